/*
 * Declares storage access for Dx tile configurations. It can read them by a set of ids or all at
 * once, and save one, with each outcome wrapped in a CommandResult.
 */
using System;
using System.Collections.Generic;
using AppService.Core.Models.Configuration;
using AppService.Frameworks.Validation;

namespace cyviRix.FrameworkBO.Interfaces.Configuration
{
    public interface IDxTileConfigurationRepository
    {
        CommandResult<IList<DxTileConfigurationDto>> GetConfigs(IEnumerable<Guid> configIds);
        CommandResult<IList<DxTileConfigurationDto>> GetAllConfigs();
        CommandResult<DxTileConfigurationDto> SaveConfig(DxTileConfigurationDto configDto);
    }
}
