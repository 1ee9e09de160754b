using System;
using AppService.Core.Models.FacilityPortal;
using AppService.Frameworks.Validation;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces.FacilityPortal
{
    /// <summary>
    /// Facility portal access to service sites. Nothing is saved here: the caller saves the context.
    /// </summary>
    public interface IFacilityPortalServiceSiteService
    {
        CommandResult<CreateServiceSiteAccountDto> CreateAccount(ObjectContext oc, Guid personId, Guid serviceSiteId);

        CommandResult<string> DeleteServiceSiteUserGroup(ObjectContext oc, Guid serviceSiteId);
    }
}
