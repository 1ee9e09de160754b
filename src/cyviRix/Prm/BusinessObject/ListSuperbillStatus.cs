/*
 * Entity wrapper over a DataRow for a superbill status, keyed by SuperbillStatusUid and holding
 * its name. The factory below works within one ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "SuperbillStatusUid")]
    public partial class ListSuperbillStatus : EntityObject
    {
        public ListSuperbillStatus(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid SuperbillStatusUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
    }

    /// <summary>
    /// Factory bound to the ObjectContext passed to it.
    /// </summary>
    public class ListSuperbillStatusFactory : ObjectFactory<ListSuperbillStatus>
    {
        public ListSuperbillStatusFactory(ObjectContext context) : base(context) { }
    }
}
