/*
 * Maps a patient referral row to an entity exposing its key and the uid of its referral tracking
 * status, with a factory bound to an object context.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class PatientReferral : EntityObject
    {
        public PatientReferral(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PatientReferralUid { get => Get<Guid>(); set => Set(value); }
        public Guid ReferralTrackingStatusUid { get => Get<Guid>(); set => Set(value); }
    }

    public class PatientReferralFactory : ObjectFactory<PatientReferral>
    {
        public PatientReferralFactory(ObjectContext context) : base(context) { }
    }
}
