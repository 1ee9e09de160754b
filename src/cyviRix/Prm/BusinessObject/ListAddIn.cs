/*
 * Maps an add-in list row, keyed by AddInUid as the Entity attribute declares, with an Inactive
 * flag. Its factory is bound to an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "AddInUid")]
    public partial class ListAddIn : EntityObject
    {
        public ListAddIn(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AddInUid { get => Get<Guid>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
    }

    public class ListAddInFactory : ObjectFactory<ListAddIn>
    {
        public ListAddInFactory(ObjectContext context) : base(context) { }
    }
}
