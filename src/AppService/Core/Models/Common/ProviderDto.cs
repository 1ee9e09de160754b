/*
 * Provider identity and contact data: first and last names, plus a FullName that is stored
 * separately and not derived from them, and license, two emails and specialty.
 * DefaultServiceSiteId and FinancialCenterId are nullable, so a provider can carry neither.
 */
using System;

namespace AppService.Core.Models.Common
{
    public class ProviderDto
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }
        public string ExternalId { get; set; }
        public Guid? DefaultServiceSiteId { get; set; }
        public Guid? FinancialCenterId { get; set; }
        public string ProviderLicense { get; set; }
        public string Email1 { get; set; }
        public string Email2 { get; set; }
        public string SpecialityName { get; set; }
    }
}
