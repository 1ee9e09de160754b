using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class AccessControl : EntityObject
    {
        public AccessControl(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AccessControlUid { get => Get<Guid>(); set => Set(value); }
        public Guid SecurityUid { get => Get<Guid>(); set => Set(value); }
        public Guid ParentObjectUid { get => Get<Guid>(); set => Set(value); }
        public Guid ObjectUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// The user or user group the entry is granted to; the server load of a user's access
        /// control returns the entries of the user and of the user's groups.
        /// </summary>
        public Guid UserOrGroupUid { get => Get<Guid>(); set => Set(value); }
        public string ObjectName { get => Get<string>(); set => Set(value); }
        public int Permission { get => Get<int>(); set => Set(value); }
        public SecurityMask SecurityMask => new SecurityMask(Permission);
    }

    public class AccessControlFactory : ObjectFactory<AccessControl>
    {
        public AccessControlFactory(ObjectContext context) : base(context) { }
    }
}
