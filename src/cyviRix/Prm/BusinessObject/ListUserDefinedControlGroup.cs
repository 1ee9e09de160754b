/*
 * Entity wrapper over a DataRow that exposes only its key, UserDefinedControlGroupUid. The factory
 * below works within one ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "UserDefinedControlGroupUid")]
    public partial class ListUserDefinedControlGroup : EntityObject
    {
        public ListUserDefinedControlGroup(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid UserDefinedControlGroupUid { get => Get<Guid>(); set => Set(value); }
    }

    /// <summary>
    /// Factory bound to the ObjectContext passed to it.
    /// </summary>
    public class ListUserDefinedControlGroupFactory : ObjectFactory<ListUserDefinedControlGroup>
    {
        public ListUserDefinedControlGroupFactory(ObjectContext context) : base(context) { }
    }
}
