/*
 * Result of creating a service site account: a success flag plus person, site and user group ids.
 */
using System;

namespace AppService.Core.Models.FacilityPortal
{
    public class CreateServiceSiteAccountDto
    {
        public bool Success { get; set; }
        public Guid PersonId { get; set; }
        public Guid ServiceSiteId { get; set; }
        public Guid UserGroupId { get; set; }
    }
}
