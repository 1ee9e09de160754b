/*
 * Holds an HL7 partner with its external id and its transmission settings text. It reaches its
 * partner messages through the HL7PartnerUid relation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class HL7Partner : EntityObject
    {
        public HL7Partner(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid HL7PartnerUid { get => Get<Guid>(); set => Set(value); }
        public string ExternalId { get => Get<string>(); set => Set(value); }
        public string TransmissionSettings { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Returns the related HL7PartnerMessage rows whose HL7PartnerUid matches this partner's
        /// key.
        /// </summary>
        public IEntityObjectList<HL7PartnerMessage> HL7PartnerMessageHL7Partner => GetRelatedList<HL7PartnerMessage>("HL7PartnerUid");
    }

    public class HL7PartnerFactory : ObjectFactory<HL7Partner>
    {
        public HL7PartnerFactory(ObjectContext context) : base(context) { }
    }
}
