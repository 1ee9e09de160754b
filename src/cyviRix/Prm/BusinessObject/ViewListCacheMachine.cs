/*
 * Exposes one cache server row, keyed by CacheMachineUid, with its replication flags and interval.
 * The factory builds these entities within a given ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A cache server machine with its replication settings (the view over ListCacheMachine).
    /// </summary>
    [Entity(PrimaryKey = "CacheMachineUid")]
    public partial class ViewListCacheMachine : EntityObject
    {
        public ViewListCacheMachine(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid CacheMachineUid { get => Get<Guid>(); set => Set(value); }
        public bool ReplicateEverything { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// The interval is a plain count of seconds, and no range or zero check is made here.
        /// </summary>
        public int TriggerReplicationSeconds { get => Get<int>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
    }

    public class ViewListCacheMachineFactory : ObjectFactory<ViewListCacheMachine>
    {
        public ViewListCacheMachineFactory(ObjectContext context) : base(context) { }
    }
}
