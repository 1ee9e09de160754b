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
    }

    public class ListSecurityFactory : ObjectFactory<ListSecurity>
    {
        public ListSecurityFactory(ObjectContext context) : base(context) { }
    }
}
