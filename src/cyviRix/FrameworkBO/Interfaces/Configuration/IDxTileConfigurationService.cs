/*
 * Mirrors the member names and return types of IDxTileConfigurationRepository. Each member adds an
 * ObjectContext as its first parameter, so every read or save runs within a caller-supplied
 * context.
 */
using AppService.Core.Models.Configuration;
using AppService.Frameworks.Validation;
using Neo.Core;
using System;
using System.Collections.Generic;

namespace cyviRix.FrameworkBO.Interfaces.Configuration
{
    public interface IDxTileConfigurationService
    {
        CommandResult<IList<DxTileConfigurationDto>> GetConfigs(ObjectContext objectContext, IEnumerable<Guid> configIds);
        CommandResult<IList<DxTileConfigurationDto>> GetAllConfigs(ObjectContext objectContext);
        CommandResult<DxTileConfigurationDto> SaveConfig(ObjectContext objectContext, DxTileConfigurationDto configDto);
    }
}
