/*
 * Wraps a row linking a service site to a user group, with an inactive flag and both keys resolved
 * to their list entries; the factory binds the type to an object context.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Links a service site to the user group of its facility portal users.
    /// </summary>
    public partial class RelServiceSiteUserGroup : EntityObject
    {
        public RelServiceSiteUserGroup(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid RelServiceSiteUserGroupUid { get => Get<Guid>(); set => Set(value); }
        public Guid ServiceSiteUid { get => Get<Guid>(); set => Set(value); }
        public Guid UserGroupUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Inactive is a plain bool here, so a link can be switched off without removing the row.
        /// </summary>
        public bool Inactive { get => Get<bool>(); set => Set(value); }

        /// <summary>
        /// Each related property resolves its own key column, ServiceSiteUid or UserGroupUid,
        /// through GetRelated.
        /// </summary>
        public ListServiceSite ServiceSite => GetRelated<ListServiceSite>("ServiceSiteUid");
        public ListUserGroup UserGroup => GetRelated<ListUserGroup>("UserGroupUid");
    }

    public class RelServiceSiteUserGroupFactory : ObjectFactory<RelServiceSiteUserGroup>
    {
        public RelServiceSiteUserGroupFactory(ObjectContext context) : base(context) { }
    }
}
