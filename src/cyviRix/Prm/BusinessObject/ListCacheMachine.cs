using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "CacheMachineUid")]
    public partial class ListCacheMachine : EntityObject
    {
        public ListCacheMachine(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid CacheMachineUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>Replication mode of a cache machine; Normal replicates both ways, the overrides force one direction.</summary>
        public enum ReplicationModes
        {
            Normal = 0,
            OverrideUpload = 1,
            OverrideDownload = 2
        }
    }

    public class ListCacheMachineFactory : ObjectFactory<ListCacheMachine>
    {
        public ListCacheMachineFactory(ObjectContext context) : base(context) { }
    }
}
