/*
 * Exposes one responsible party row of an account, keyed by AccountResponsiblePartyUid. Its
 * factory builds these entities within a given ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A responsible party of an account.
    /// </summary>
    [Entity(PrimaryKey = "AccountResponsiblePartyUid")]
    public partial class ViewResponsibleParty : EntityObject
    {
        public ViewResponsibleParty(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// This is the only column mapped, and it matches the key named in the Entity attribute.
        /// </summary>
        public Guid AccountResponsiblePartyUid { get => Get<Guid>(); set => Set(value); }
    }

    public class ViewResponsiblePartyFactory : ObjectFactory<ViewResponsibleParty>
    {
        public ViewResponsiblePartyFactory(ObjectContext context) : base(context) { }
    }
}
