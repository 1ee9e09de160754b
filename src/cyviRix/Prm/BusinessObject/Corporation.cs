/*
 * Represents a corporation with a name, an email, and keys to an address and a phone. Address and
 * Phone1 use GetRelated to resolve those keys into Address and Phone objects, so the formatted
 * text of Address can be reached from here.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class Corporation : EntityObject
    {
        public Corporation(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid CorporationUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string Email1 { get => Get<string>(); set => Set(value); }
        public Guid AddressUid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone1Uid { get => Get<Guid>(); set => Set(value); }
        public Address Address => GetRelated<Address>("AddressUid");
        public Phone Phone1 => GetRelated<Phone>("Phone1Uid");
    }

    public class CorporationFactory : ObjectFactory<Corporation>
    {
        public CorporationFactory(ObjectContext context) : base(context) { }
    }
}
