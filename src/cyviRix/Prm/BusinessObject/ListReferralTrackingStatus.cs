/*
 * Wraps one data row as a referral tracking status keyed by ReferralTrackingStatusUid, exposing
 * only the key and an Inactive flag; the paired factory binds ObjectFactory to this type for
 * lookup and creation.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "ReferralTrackingStatusUid")]
    public partial class ListReferralTrackingStatus : EntityObject
    {
        public ListReferralTrackingStatus(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid ReferralTrackingStatusUid { get => Get<Guid>(); set => Set(value); }
        public bool Inactive { get => Get<bool>(); set => Set(value); }
    }

    public class ListReferralTrackingStatusFactory : ObjectFactory<ListReferralTrackingStatus>
    {
        public ListReferralTrackingStatusFactory(ObjectContext context) : base(context) { }
    }
}
