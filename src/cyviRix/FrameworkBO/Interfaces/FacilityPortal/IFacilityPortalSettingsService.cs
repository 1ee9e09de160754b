using AppService.Core.Models.FacilityPortal;
using AppService.Frameworks.Validation;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces.FacilityPortal
{
    /// <summary>
    /// The facility portal settings kept as product parameters. Posting does not save: the caller
    /// saves the context.
    /// </summary>
    public interface IFacilityPortalSettingsService
    {
        CommandResult<bool> PostFacilityPortalConfiguration(ObjectContext objectContext, FacilityPortalConfigurationsDto facilityPortalConfigurationDto);

        CommandResult<FacilityPortalConfigurationsDto> GetFacilityPortalConfigurationDto(ObjectContext objectContext);
    }
}
