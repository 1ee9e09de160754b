/*
 * Offers the same six operations as IUIConfigurationRepository, each with an added ObjectContext.
 * GetUserList, UpdateUserList and SaveAs also take a CurrentUserDto, which the repository versions
 * do not receive.
 */
using System.Collections.Generic;
using AppService.Core.Models.Configuration;
using AppService.Frameworks.Validation;
using Neo.Core;
using cyviRix.Framework.Context;

namespace cyviRix.FrameworkBO.Interfaces.Configuration
{
    public interface IUIConfigurationService
    {
        CommandResult<UIConfigurationDto> GetConfig(ObjectContext objectContext, System.Guid configId);
        CommandResult<IList<UIConfigurationDto>> GetAllConfigs(ObjectContext objectContext, string dataTypeId);
        CommandResult<IList<UIConfigurationDto>> GetUserList(CurrentUserDto user, ObjectContext objectContext);
        CommandResult<RelPersonUIConfigurationUpdateDto> UpdateUserList(CurrentUserDto user, ObjectContext objectContext, RelPersonUIConfigurationUpdateDto dto);
        CommandResult<UIConfigurationDto> Save(ObjectContext objectContext, UIConfigurationDto uiConfig);
        CommandResult<UIConfigurationDto> SaveAs(CurrentUserDto user, ObjectContext objectContext, UIConfigurationDto uiConfig);
        /// <summary>
        /// Unlike the other members, this returns a plain list rather than a CommandResult. Because
        /// configname defaults to null, callers may pass only the data type id.
        /// </summary>
        IList<UIConfigurationDto> GetUIConfigurationList(Neo.Core.ObjectContext objectContext, string dataTypeId, string configname = null);
    }
}
