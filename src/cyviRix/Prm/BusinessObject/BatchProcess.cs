/*
 * Wraps a batch-process row that exposes only its key, BatchProcessUid, through Get and Set, plus
 * a factory built over an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class BatchProcess : EntityObject
    {
        public BatchProcess(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid BatchProcessUid { get => Get<Guid>(); set => Set(value); }
    }

    public class BatchProcessFactory : ObjectFactory<BatchProcess>
    {
        public BatchProcessFactory(ObjectContext context) : base(context) { }
    }
}
