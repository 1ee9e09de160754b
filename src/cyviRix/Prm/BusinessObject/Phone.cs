using System;
using System.Data;
using System.Linq;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class Phone : EntityObject
    {
        public Phone(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PhoneUid { get => Get<Guid>(); set => Set(value); }
        public string PhoneNumber { get => Get<string>(); set => Set(value); }
        public Guid PhoneTypeUid { get => Get<Guid>(); set => Set(value); }

        /// <summary>
        /// Name of the phone type, such as "Office" or "Fax".
        /// </summary>
        public string PhoneType { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// True when the number has at least the ten digits of a full number.
        /// </summary>
        public bool IsComplete => PhoneNumber != null && PhoneNumber.Count(char.IsDigit) >= 10;
    }

    public class PhoneFactory : ObjectFactory<Phone>
    {
        public PhoneFactory(ObjectContext context) : base(context) { }
    }
}
