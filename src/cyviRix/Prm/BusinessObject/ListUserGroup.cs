/*
 * Entity wrapper over a DataRow for a user group, keyed by UserGroupUid. It holds a name, notes,
 * an external identifier, an Inactive flag and an int UserDefined value.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "UserGroupUid")]
    public partial class ListUserGroup : EntityObject
    {
        public ListUserGroup(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid UserGroupUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        public string ExternalID { get => Get<string>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Held as a plain int; this class gives its values no meaning.
        /// </summary>
        public int UserDefined { get => Get<int>(); set => Set(value); }
    }

    public class ListUserGroupFactory : ObjectFactory<ListUserGroup>
    {
        public ListUserGroupFactory(ObjectContext context) : base(context) { }
    }
}
