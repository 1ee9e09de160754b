/*
 * Maps a job history row by its JobHistoryUid key alone, with a factory bound to an ObjectContext.
 * This class declares no other columns.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class JobHistory : EntityObject
    {
        public JobHistory(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid JobHistoryUid { get => Get<Guid>(); set => Set(value); }
    }

    public class JobHistoryFactory : ObjectFactory<JobHistory>
    {
        public JobHistoryFactory(ObjectContext context) : base(context) { }
    }
}
