/*
 * Maps a batch process type list row by its BatchProcessTypeUid key only; this class declares no
 * other columns. Its factory is bound to an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "BatchProcessTypeUid")]
    public partial class ListBatchProcessType : EntityObject
    {
        public ListBatchProcessType(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid BatchProcessTypeUid { get => Get<Guid>(); set => Set(value); }
    }

    public class ListBatchProcessTypeFactory : ObjectFactory<ListBatchProcessType>
    {
        public ListBatchProcessTypeFactory(ObjectContext context) : base(context) { }
    }
}
