using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A provider's e-prescribing directory entry at one service site.
    /// </summary>
    public partial class ProviderDirectory : EntityObject
    {
        public ProviderDirectory(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid ProviderDirectoryUid { get => Get<Guid>(); set => Set(value); }
        public Guid ProviderUid { get => Get<Guid>(); set => Set(value); }
        public Guid ServiceSiteUid { get => Get<Guid>(); set => Set(value); }
        public string SPI { get => Get<string>(); set => Set(value); }
        public string NPI { get => Get<string>(); set => Set(value); }
        public string LastName { get => Get<string>(); set => Set(value); }
        public string FirstName { get => Get<string>(); set => Set(value); }
        public Guid AddressUid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone1Uid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone2Uid { get => Get<Guid>(); set => Set(value); }

        /// <summary>
        /// Directory service level bits: 16 cancel, 2048 controlled substances.
        /// </summary>
        public int ServiceLevel { get => Get<int>(); set => Set(value); }

        /// <summary>
        /// The service levels by name, such as "New,Refill,Cancel,ControlledSubstance".
        /// </summary>
        public string ServiceLevelList { get => Get<string>(); set => Set(value); }

        public bool IsEPCSEnabled { get => Get<bool>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }

        public bool IsCancelRxEnabled => (ServiceLevel & 16) == 16;

        public Provider Provider => GetRelated<Provider>("ProviderUid");
        public Address Address => GetRelated<Address>("AddressUid");

        /// <summary>
        /// The first of the entry's phones with the given phone type, or null.
        /// </summary>
        public Phone GetPrimaryPhone(Guid phoneTypeUid)
        {
            foreach (Phone phone in new[] { GetRelated<Phone>("Phone1Uid"), GetRelated<Phone>("Phone2Uid") })
            {
                if (phone != null && phone.PhoneTypeUid == phoneTypeUid)
                {
                    return phone;
                }
            }
            return null;
        }

        /// <summary>
        /// The active directory entry of the provider at the service site, or null.
        /// </summary>
        public static ProviderDirectory GetProviderDirectory(Provider provider, Guid serviceSiteUid)
        {
            return new ProviderDirectoryFactory(provider.Context).FindFirst(
                "ProviderUid = {0} AND ServiceSiteUid = {1} AND Inactive = {2}", provider.PersonUid, serviceSiteUid, false);
        }
    }

    public class ProviderDirectoryFactory : ObjectFactory<ProviderDirectory>
    {
        public ProviderDirectoryFactory(ObjectContext context) : base(context) { }
    }
}
