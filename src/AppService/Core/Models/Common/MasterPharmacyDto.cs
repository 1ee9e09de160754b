/*
 * Describes a master pharmacy record: name, NPI, email, an AddressDto, up to three PhoneNumberDto
 * values, mail-order, fax-only, EPCS and e-prescribing flags, and the sig length limit. The
 * clearinghouse appears twice: as PharmacyClearinghouseUid with two flattened inactive flags, and
 * as a nested PharmacyClearinghouseDto. The class itself does not keep these two in step.
 * ServiceLevelCode is nullable, so an absent code stays null rather than 0.
 */
using System;

namespace AppService.Core.Models.Common
{
    public class MasterPharmacyDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string CrossStreet { get; set; }
        public string NPI { get; set; }
        public string Email { get; set; }
        public bool MailOrderEnabled { get; set; }
        public bool IsMailOrder { get; set; }
        public bool IsFaxOnly { get; set; }
        public bool IsEpcsPharmacy { get; set; }
        public bool Inactive { get; set; }
        public int? ServiceLevelCode { get; set; }
        public bool ConfiguredForEPrescribing { get; set; }
        public int SigDirectionsMaxLength { get; set; }
        public Guid PharmacyClearinghouseUid { get; set; }
        public bool PharmacyClearinghouseInactivateFaxOnly { get; set; }
        public bool PharmacyClearinghouseInactive { get; set; }
        public PharmacyClearinghouseDto PharmacyClearinghouse { get; set; }
        public AddressDto Address { get; set; }
        public PhoneNumberDto Phone1 { get; set; }
        public PhoneNumberDto Phone2 { get; set; }
        public PhoneNumberDto Phone3 { get; set; }
    }
}
