/*
 * Wraps one data row as a pharmacy keyed by PharmacyUid, storing its address, three phones and
 * master pharmacy as Guid columns. Each of these foreign keys has a matching read-only property
 * that fetches the related entity through GetRelated. The paired factory binds ObjectFactory to
 * this type for lookup and creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "PharmacyUid")]
    public partial class ListPharmacy : EntityObject
    {
        public ListPharmacy(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid PharmacyUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        public Guid AddressUid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone1Uid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone2Uid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone3Uid { get => Get<Guid>(); set => Set(value); }
        public Guid MasterPharmacyUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Each accessor looks up the related entity by the key column it names as a string, so
        /// these strings must stay in step with the Uid properties above.
        /// </summary>
        public Address Address => GetRelated<Address>("AddressUid");
        public Phone Phone1 => GetRelated<Phone>("Phone1Uid");
        public Phone Phone2 => GetRelated<Phone>("Phone2Uid");
        public Phone Phone3 => GetRelated<Phone>("Phone3Uid");
        public MasterPharmacy MasterPharmacy => GetRelated<MasterPharmacy>("MasterPharmacyUid");
    }

    public class ListPharmacyFactory : ObjectFactory<ListPharmacy>
    {
        public ListPharmacyFactory(ObjectContext context) : base(context) { }
    }
}
