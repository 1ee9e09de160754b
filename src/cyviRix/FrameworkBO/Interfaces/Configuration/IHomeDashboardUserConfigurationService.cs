using AppService.Core.Models.HomeDashboard;
using AppService.Frameworks.Validation;
using Neo.Core;
using System;



namespace cyviRix.FrameworkBO.Interfaces.Configuration
{
    /// <summary>
    /// Context-aware version of the dashboard configuration contract. It adds Delete, which the
    /// repository does not define.
    /// </summary>
    public interface IHomeDashboardUserConfigurationService
    {
        /// <summary>
        /// This command will get the specified dashboard name
        /// </summary>
        CommandResult<HomeDashboardUserConfigurationDto> Get(ObjectContext objectContext, Guid configId);

        /// <summary>
        /// This command will get dashboard name based on userId, instanceId, and typeId
        /// </summary>
        CommandResult<HomeDashboardUserConfigurationDto> Get(ObjectContext objectContext, Guid userId, 
                                                             Guid InstanceId, Guid TypeUId, bool IsPrimaryControl = true);

        /// <summary>
        /// This command will save the specified dashboard name
        /// </summary>
        CommandResult<HomeDashboardUserConfigurationDto> Save(ObjectContext objectContext, HomeDashboardUserConfigurationDto hdConfig);

        /// <summary>
        /// This command will delete the specified dashboard name
        /// </summary>
        CommandResult<HomeDashboardUserConfigurationDto> Delete(ObjectContext objectContext, HomeDashboardUserConfigurationDto hdConfig);

        /// <summary>
        /// This command will save a new user configuration of HomeDashboardUserConfigurationDto
        /// </summary>
        CommandResult<HomeDashboardUserConfigurationDto> Create(ObjectContext objectContext, HomeDashboardUserConfigurationDto hdConfig);
    }
}
