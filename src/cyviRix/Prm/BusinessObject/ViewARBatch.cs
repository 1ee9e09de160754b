/*
 * Reads one accounts receivable batch row, keyed by ARBatchUid as the Entity attribute names. Its
 * factory works on a given ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// An accounts receivable batch with its general ledger date.
    /// </summary>
    [Entity(PrimaryKey = "ARBatchUid")]
    public partial class ViewARBatch : EntityObject
    {
        public ViewARBatch(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ARBatchUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// This is nullable, so a batch whose column holds no ledger date reads as null and callers
        /// must handle it.
        /// </summary>
        public DateTime? GLDate { get => Get<DateTime?>(); set => Set(value); }
    }

    public class ViewARBatchFactory : ObjectFactory<ViewARBatch>
    {
        public ViewARBatchFactory(ObjectContext context) : base(context) { }
    }
}
