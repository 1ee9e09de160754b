/*
 * Maps one outbound transmission row to an entity object whose properties read and write columns
 * through the base class's Get and Set. TransmissionOutboundFactory adds nothing of its own and
 * works on the ObjectContext it is given.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A message waiting to be, or already, sent to an outside system.
    /// </summary>
    public partial class TransmissionOutbound : EntityObject
    {
        public TransmissionOutbound(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid TransmissionOutboundUid { get => Get<Guid>(); set => Set(value); }
        public string TransmissionType { get => Get<string>(); set => Set(value); }
        public Guid ForeignObjectUid { get => Get<Guid>(); set => Set(value); }
        public string Description { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// The control data is kept as a raw string, and this class never parses it as XML.
        /// </summary>
        public string TransmissionControlXML { get => Get<string>(); set => Set(value); }
        public string RawMessage { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Nothing in this class raises this count, so any code that retries a send has to set it.
        /// </summary>
        public int NumberOfTransmissionAttempts { get => Get<int>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
    }

    public class TransmissionOutboundFactory : ObjectFactory<TransmissionOutbound>
    {
        public TransmissionOutboundFactory(ObjectContext context) : base(context) { }
    }
}
