/*
 * Wraps one data row as a message sub type keyed by MessageSubTypeUid, holding the Guid of its
 * parent type as a plain column with no related-object accessor; the paired factory binds
 * ObjectFactory to this type.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "MessageSubTypeUid")]
    public partial class ListMessageSubType : EntityObject
    {
        public ListMessageSubType(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid MessageSubTypeUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>The message type the sub type belongs to.</summary>
        public Guid MessageTypeUid { get => Get<Guid>(); set => Set(value); }
    }

    public class ListMessageSubTypeFactory : ObjectFactory<ListMessageSubType>
    {
        public ListMessageSubTypeFactory(ObjectContext context) : base(context) { }
    }
}
