/*
 * Wraps a row granting a person's web account access to a service site. It is stored as a link key
 * plus the site and person keys, and the factory binds the type to an object context.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Gives a person's web account access to a service site.
    /// </summary>
    public partial class RelServiceSitePersonWeb : EntityObject
    {
        public RelServiceSitePersonWeb(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid RelServiceSitePersonWebUid { get => Get<Guid>(); set => Set(value); }
        public Guid ServiceSiteUid { get => Get<Guid>(); set => Set(value); }
        public Guid PersonUid { get => Get<Guid>(); set => Set(value); }
    }

    public class RelServiceSitePersonWebFactory : ObjectFactory<RelServiceSitePersonWeb>
    {
        public RelServiceSitePersonWebFactory(ObjectContext context) : base(context) { }
    }
}
