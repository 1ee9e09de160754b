/*
 * Declares storage access for UI configurations. It fetches one by id, lists all for a data type
 * id, lists and updates the user list, and writes through Save or SaveAs, with each result wrapped
 * in a CommandResult.
 */
using System.Collections.Generic;
using AppService.Core.Models.Configuration;
using AppService.Frameworks.Validation;

namespace cyviRix.FrameworkBO.Interfaces.Configuration
{
    public interface IUIConfigurationRepository
    {
        CommandResult<UIConfigurationDto> GetConfig(System.Guid configId);
        CommandResult<IList<UIConfigurationDto>> GetAllConfigs(string dataTypeId);
        CommandResult<IList<UIConfigurationDto>> GetUserList();
        CommandResult<RelPersonUIConfigurationUpdateDto> UpdateUserList(RelPersonUIConfigurationUpdateDto dto);
        CommandResult<UIConfigurationDto> Save(UIConfigurationDto uiConfig);
        CommandResult<UIConfigurationDto> SaveAs(UIConfigurationDto uiConfig);
    }
}
