/*
 * Wraps one data row as an integration partner keyed by IntegrationPartnerUid. It keeps an
 * AdditionalOutboundXML column as unparsed text, alongside TestMode and Inactive flags. The paired
 * factory binds ObjectFactory to this type for lookup and creation within an ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "IntegrationPartnerUid")]
    public partial class ListIntegrationPartner : EntityObject
    {
        public ListIntegrationPartner(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid IntegrationPartnerUid { get => Get<Guid>(); set => Set(value); }
        public string AdditionalOutboundXML { get => Get<string>(); set => Set(value); }
        public bool TestMode { get => Get<bool>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
    }

    public class ListIntegrationPartnerFactory : ObjectFactory<ListIntegrationPartner>
    {
        public ListIntegrationPartnerFactory(ObjectContext context) : base(context) { }
    }
}
