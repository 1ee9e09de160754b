/*
 * Represents the party responsible for an account. It holds both a PersonUid and a CorporationUid
 * key, an inactive flag, the date it entered collections, the last statement date and
 * last-modified audit values. Values are read and written through the base entity's Get and Set.
 * Only the person has a navigation property, resolved from PersonUid.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class AccountResponsibleParty : EntityObject
    {
        public AccountResponsibleParty(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AccountResponsiblePartyUid { get => Get<Guid>(); set => Set(value); }
        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
        public Guid CorporationUid { get => Get<Guid>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// DateEnteredCollections is typed NeoDate, while the other dates here are DateTime.
        /// </summary>
        public NeoDate DateEnteredCollections { get => Get<NeoDate>(); set => Set(value); }
        public DateTime LastStatementDate { get => Get<DateTime>(); set => Set(value); }
        public DateTime LastModifiedDate { get => Get<DateTime>(); set => Set(value); }
        public Guid LastModifiedByUid { get => Get<Guid>(); set => Set(value); }
        public string ReportCaption { get => Get<string>(); set => Set(value); }
        public Person Person => GetRelated<Person>("PersonUid");
    }

    public class AccountResponsiblePartyFactory : ObjectFactory<AccountResponsibleParty>
    {
        public AccountResponsiblePartyFactory(ObjectContext context) : base(context) { }
    }
}
