using System;
using AppService.Core.Models.HomeDashboard;
using AppService.Frameworks.Validation;

namespace cyviRix.FrameworkBO.Interfaces.Configuration
{
    /// <summary>
    /// Configurations are found either by their own id or by the user, instance and type triple.
    /// Save and Create are separate calls, so a caller must know whether the record already exists.
    /// </summary>
    public interface IHomeDashboardUserConfigurationRepository
    {
        /// <summary>
        /// This command will save the dashboard user configuration
        /// </summary>
        /// <param name="CommandResult<HomeDashboardUserConfigurationDto>"></param>
        CommandResult<HomeDashboardUserConfigurationDto> Save(HomeDashboardUserConfigurationDto uiConfig);

        /// <summary>
        /// This command will create the dashboard user configuration
        /// </summary>
        /// <param name="CommandResult<HomeDashboardUserConfigurationDto>"></param>
        CommandResult<HomeDashboardUserConfigurationDto> Create(HomeDashboardUserConfigurationDto uiConfig);

        /// <summary>
        /// This command will get the configuration based on the configId
        /// </summary>
        /// <param name="Guid" configId></param>
        /// <param name="CommandResult<HomeDashboardUserConfigurationDto>"></param>
        CommandResult<HomeDashboardUserConfigurationDto> Get(Guid id);

        /// <summary>
        /// This command will get the configuration based on the userId, 
        /// instanceId and TypeId
        /// </summary>
        /// <param name="Guid" configId></param>
        /// <param name="Guid" instanceId></param>
        /// <param name="Guid" typeId></param>
        /// <param name="CommandResult<HomeDashboardUserConfigurationDto>"></param>
        CommandResult<HomeDashboardUserConfigurationDto> Get(Guid UserId, Guid InstanceId, Guid TypeId, bool isPrimaryControl = true);
    }
}
