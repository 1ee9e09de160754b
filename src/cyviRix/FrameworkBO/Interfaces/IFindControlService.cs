/*
 * Backs a find control. It provides the initial UI behavior, searches that return DTOs or raw
 * entity lists with column configuration, MFU and MRU lists, updates to those lists, and lookup of
 * selected items. Every member except GetInitializeUIBehavior takes an object context and a user
 * id.
 */
using System;
using System.Collections.Generic;
using AppService.Core.Models.FindControl;
using AppService.Frameworks.Validation;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IFindControlService
    {
        CommandResult<FindControlUIBehaviorDto> GetInitializeUIBehavior();

        CommandResult<FindControlResultDto> Search(ObjectContext objectContext, Guid userId, FindControlSearchDto searchDto);
        /// <summary>
        /// Returns entities instead of DTOs and hands back the column configuration through the out
        /// parameter.
        /// </summary>
        CommandResult<IEntityObjectList> GetSearchEntityObjects(
            ObjectContext objectContext, Guid userId, FindControlSearchDto searchDto,
            out FindControlColumnsConfigDto cols);

        CommandResult<FindControlResultDto> GetMFUList(
            ObjectContext objectContext, Guid userId, int maxRows, FindControlSearchDto searchDto);
        CommandResult<FindControlResultDto> GetMRUList(
            ObjectContext objectContext, Guid userId, int maxRows, FindControlSearchDto searchDto);
        /// <summary>
        /// Takes the ids the user selected and returns a sequence of ids inside its CommandResult.
        /// </summary>
        CommandResult<IEnumerable<Guid>> Update_MFU_MRU_List(
            ObjectContext objectContext, Guid userId, IEnumerable<Guid> selectedIds);

        CommandResult<FindControlResultDto> GetSelectedItems(
            ObjectContext objectContext, Guid userId, IEnumerable<Guid> selectedIds);

        /// <summary>
        /// Generic form of the MFU list; T must implement IGeneralObject, and results come back
        /// without a CommandResult wrapper.
        /// </summary>
        IEntityObjectList<T> GetMFUListAsEntityObjects<T>(ObjectContext objectContext, Guid userId, int maxRows, FindControlSearchDto searchDto) where T : IGeneralObject;
    }
}
