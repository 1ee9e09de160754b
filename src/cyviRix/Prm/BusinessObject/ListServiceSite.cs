/*
 * Entity wrapper over a DataRow for a service site. It holds the site's names, flags and key
 * columns. The related type, address and four phones are resolved through GetRelated on the key
 * column named in each property. GetPrimaryPhone searches those four phones in slot order, Phone1
 * first, for one of a given type.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "ServiceSiteUid")]
    public partial class ListServiceSite : EntityObject
    {
        public ListServiceSite(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ServiceSiteUid { get => Get<Guid>(); set => Set(value); }
        public string Name { get => Get<string>(); set => Set(value); }
        public string FormalName { get => Get<string>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
        public string ExternalID { get => Get<string>(); set => Set(value); }
        public Guid FinancialCenterUid { get => Get<Guid>(); set => Set(value); }
        public Guid ServiceSiteTypeUid { get => Get<Guid>(); set => Set(value); }
        public Guid AddressUid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone1Uid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone2Uid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone3Uid { get => Get<Guid>(); set => Set(value); }
        public Guid Phone4Uid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Each related property resolves the object whose key is held in the named column, so
        /// changing a key column changes what its property returns.
        /// </summary>
        public ListServiceSiteType ServiceSiteType => GetRelated<ListServiceSiteType>("ServiceSiteTypeUid");
        public Address Address => GetRelated<Address>("AddressUid");
        public Phone Phone1 => GetRelated<Phone>("Phone1Uid");
        public Phone Phone2 => GetRelated<Phone>("Phone2Uid");
        public Phone Phone3 => GetRelated<Phone>("Phone3Uid");
        public Phone Phone4 => GetRelated<Phone>("Phone4Uid");

        /// <summary>The first of Phone1..Phone4 whose type is phoneTypeUid, or null.</summary>
        public Phone GetPrimaryPhone(Guid phoneTypeUid)
        {
            // All four phones are resolved before the loop starts. The null check skips empty
            // slots. The first slot with a matching PhoneTypeUid wins, so with Phone2 and Phone4
            // both of that type, Phone2 is returned.
            foreach (Phone phone in new[] { Phone1, Phone2, Phone3, Phone4 })
            {
                if (phone != null && phone.PhoneTypeUid == phoneTypeUid)
                    return phone;
            }
            // Reached when no slot matches, including when all four slots are empty.
            return null;
        }
    }

    public class ListServiceSiteFactory : ObjectFactory<ListServiceSite>
    {
        public ListServiceSiteFactory(ObjectContext context) : base(context) { }
    }
}
