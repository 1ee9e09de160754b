using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Users and user groups in one list; UserGroupType is "Group" for a group.
    /// </summary>
    [Entity(PrimaryKey = "UId")]
    public partial class ViewFindUserAndUserGroup : EntityObject
    {
        public ViewFindUserAndUserGroup(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid UId { get => Get<Guid>(); set => Set(value); }
        public string UserGroupType { get => Get<string>(); set => Set(value); }
    }

    public class ViewFindUserAndUserGroupFactory : ObjectFactory<ViewFindUserAndUserGroup>
    {
        public ViewFindUserAndUserGroupFactory(ObjectContext context) : base(context) { }
    }
}
