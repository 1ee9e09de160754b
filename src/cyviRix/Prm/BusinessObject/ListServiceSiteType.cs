/*
 * Entity wrapper over a DataRow for a service site type, keyed by ServiceSiteTypeUid and holding
 * its ANSICode. ListServiceSite reaches it through ServiceSiteType.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "ServiceSiteTypeUid")]
    public partial class ListServiceSiteType : EntityObject
    {
        public ListServiceSiteType(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ServiceSiteTypeUid { get => Get<Guid>(); set => Set(value); }
        public string ANSICode { get => Get<string>(); set => Set(value); }
    }

    /// <summary>
    /// Factory bound to one ObjectContext, which makes and loads ListServiceSiteType objects in
    /// that context.
    /// </summary>
    public class ListServiceSiteTypeFactory : ObjectFactory<ListServiceSiteType>
    {
        public ListServiceSiteTypeFactory(ObjectContext context) : base(context) { }
    }
}
