/*
 * Exposes one row of a combined list of users, user groups and facility portal groups, keyed by
 * UId. Its factory builds these within a given ObjectContext.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// Users, user groups and facility portal groups in one list.
    /// </summary>
    [Entity(PrimaryKey = "UId")]
    public partial class ViewFindUserAndUserGroupAndFacilityPortalGroup : EntityObject
    {
        public ViewFindUserAndUserGroupAndFacilityPortalGroup(DataRow row, ObjectContext context) : base(row, context) { }

        /// <summary>
        /// This matches the key spelled in the Entity attribute above. The class has no column
        /// telling which kind of entry a row is.
        /// </summary>
        public Guid UId { get => Get<Guid>(); set => Set(value); }
    }

    public class ViewFindUserAndUserGroupAndFacilityPortalGroupFactory : ObjectFactory<ViewFindUserAndUserGroupAndFacilityPortalGroup>
    {
        public ViewFindUserAndUserGroupAndFacilityPortalGroupFactory(ObjectContext context) : base(context) { }
    }
}
