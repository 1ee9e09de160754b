/*
 * Pharmacy entry with two ids, Id and PharmacyId, a SelectedPharmacy flag and a nested
 * MasterPharmacyDto. Address, Phone and Phone1 to Phone3 sit beside the matching values inside
 * MasterPharmacy, and nothing here syncs the two.
 */
using System;

namespace AppService.Core.Models.Common
{
    public class PharmacyDto
    {
        public Guid Id { get; set; }
        public Guid PharmacyId { get; set; }
        public string Name { get; set; }
        public bool SelectedPharmacy { get; set; }
        public bool Inactive { get; set; }
        public bool IsMailOrder { get; set; }
        public MasterPharmacyDto MasterPharmacy { get; set; }
        public AddressDto Address { get; set; }
        public PhoneNumberDto Phone { get; set; }
        public PhoneNumberDto Phone1 { get; set; }
        public PhoneNumberDto Phone2 { get; set; }
        public PhoneNumberDto Phone3 { get; set; }
    }
}
