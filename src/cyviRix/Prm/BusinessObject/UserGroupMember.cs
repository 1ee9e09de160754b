/*
 * Maps one membership row of a user group, and its factory works on a given ObjectContext. Each
 * row ties the group in UserGroupUid to a member user or a member group.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A member of a user group: a user, or (MemberUserGroupUid) a nested group.
    /// </summary>
    public partial class UserGroupMember : EntityObject
    {
        public UserGroupMember(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid UserGroupMemberUid { get => Get<Guid>(); set => Set(value); }
        public Guid UserGroupUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// MemberUserUid and MemberUserGroupUid are separate columns, and nothing here checks which
        /// of the two a row fills.
        /// </summary>
        public Guid MemberUserUid { get => Get<Guid>(); set => Set(value); }
        public Guid MemberUserGroupUid { get => Get<Guid>(); set => Set(value); }
        public int UserDefined { get => Get<int>(); set => Set(value); }
    }

    public class UserGroupMemberFactory : ObjectFactory<UserGroupMember>
    {
        public UserGroupMemberFactory(ObjectContext context) : base(context) { }
    }
}
