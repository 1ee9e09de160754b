/*
 * Abstract base holding the address key, two street lines, city, state and zip, each read and
 * written through Get and Set. Address derives from it and adds Country and the formatted text.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public abstract partial class AddressBase : EntityObject
    {
        protected AddressBase(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AddressUid { get => Get<Guid>(); set => Set(value); }
        public string Address1 { get => Get<string>(); set => Set(value); }
        public string Address2 { get => Get<string>(); set => Set(value); }
        public string City { get => Get<string>(); set => Set(value); }
        public string State { get => Get<string>(); set => Set(value); }
        public string Zip { get => Get<string>(); set => Set(value); }
    }
}
