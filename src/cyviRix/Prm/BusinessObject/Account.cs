/*
 * Represents an account record: the key of its responsible party, that party's relationship, an
 * eligibility link, a collection status and a collection-alert flag, all read and written through
 * Get and Set. Two read-only navigation properties use GetRelated to turn the
 * ResponsiblePartyRelationshipUid and PatienteRxEligibilityUid keys into their related objects.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class Account : EntityObject
    {
        public Account(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AccountUid { get => Get<Guid>(); set => Set(value); }
        public Guid AccountResponsiblePartyUid { get => Get<Guid>(); set => Set(value); }
        public Guid ResponsiblePartyRelationshipUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatienteRxEligibilityUid { get => Get<Guid>(); set => Set(value); }
        public Guid CollectionStatusUid { get => Get<Guid>(); set => Set(value); }
        public bool CollectionAlerted { get => Get<bool>(); set => Set(value); }
        public ListRelationship ResponsiblePartyRelationship => GetRelated<ListRelationship>("ResponsiblePartyRelationshipUid");
        public PatienteRxEligibility PatienteRxEligibility => GetRelated<PatienteRxEligibility>("PatienteRxEligibilityUid");
    }

    public class AccountFactory : ObjectFactory<Account>
    {
        public AccountFactory(ObjectContext context) : base(context) { }
    }
}
