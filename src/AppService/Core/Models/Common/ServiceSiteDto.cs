/*
 * Service site with its id, external id, an optional financial center id, one phone number and an
 * address.
 */
using System;

namespace AppService.Core.Models.Common
{
    public class ServiceSiteDto
    {
        public Guid Id { get; set; }
        public string ExternalId { get; set; }
        public Guid? FinancialCenterId { get; set; }
        public PhoneNumberDto PhoneNumber { get; set; }
        public AddressDto Address { get; set; }
    }
}
