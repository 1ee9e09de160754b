using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "SecurityUid")]
    public partial class ListSecurity : EntityObject
    {
        public ListSecurity(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid SecurityUid { get => Get<Guid>(); set => Set(value); }
        public string Id { get => Get<string>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// The security is checked at login: a login load of access control returns only the
        /// entries of such securities.
        /// </summary>
        public bool IsLoginSecurity { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// The security needs a verified identity: its entries are loaded only for a user whose
        /// identity was verified.
        /// </summary>
        public bool RequiresIdentityVerification { get => Get<bool>(); set => Set(value); }
    }

    public class ListSecurityFactory : ObjectFactory<ListSecurity>
    {
        public ListSecurityFactory(ObjectContext context) : base(context) { }
    }
}
