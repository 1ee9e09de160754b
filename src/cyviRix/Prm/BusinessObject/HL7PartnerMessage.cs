/*
 * Holds one message entry of an HL7 partner, tied to the partner by HL7PartnerUid, with a Send
 * value and the name of its send function.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class HL7PartnerMessage : EntityObject
    {
        public HL7PartnerMessage(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid HL7PartnerMessageUid { get => Get<Guid>(); set => Set(value); }
        public Guid HL7PartnerUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Send is an int column rather than a bool, and this class puts no range on it.
        /// </summary>
        public int Send { get => Get<int>(); set => Set(value); }
        public string SendFunction { get => Get<string>(); set => Set(value); }
    }

    public class HL7PartnerMessageFactory : ObjectFactory<HL7PartnerMessage>
    {
        public HL7PartnerMessageFactory(ObjectContext context) : base(context) { }
    }
}
