/*
 * Wraps a claim row holding the patient, account, status, referring provider and up to three
 * current account insurances, along with hospitalization dates and prior authorization codes. Key
 * properties resolve to related objects through GetRelated. The claim's aggregate and diagnoses
 * are found through GetRelatedList on the SuperbillUid column. The factory binds the type to an
 * object context.
 */
using System;
using System.Data;
using System.Linq;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A claim: the charges of a visit with their diagnoses and the insurances billed.
    /// </summary>
    public partial class Superbill : EntityObject
    {
        public Superbill(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid SuperbillUid { get => Get<Guid>(); set => Set(value); }
        public Guid PatientUid { get => Get<Guid>(); set => Set(value); }
        public Guid AccountUid { get => Get<Guid>(); set => Set(value); }
        public Guid SuperbillStatusUid { get => Get<Guid>(); set => Set(value); }
        public Guid ReferringProviderUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// Primary, secondary and tertiary insurances are three separate key columns, each resolved
        /// by its own property below.
        /// </summary>
        public Guid CurrentPrimaryAccountInsuranceUid { get => Get<Guid>(); set => Set(value); }
        public Guid CurrentSecondaryAccountInsuranceUid { get => Get<Guid>(); set => Set(value); }
        public Guid CurrentTertiaryAccountInsuranceUid { get => Get<Guid>(); set => Set(value); }
        public string ExternalID { get => Get<string>(); set => Set(value); }
        public string Notes { get => Get<string>(); set => Set(value); }
        public NeoDate HospitalizationStartDate { get => Get<NeoDate>(); set => Set(value); }
        public NeoDate HospitalizationEndDate { get => Get<NeoDate>(); set => Set(value); }
        public string PriorAuthorizationCode { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// There are three parallel code columns, the unsuffixed one and these two suffixed for
        /// carriers 2 and 3; AuthReferralIndicator below governs how all of them are read.
        /// </summary>
        public string PriorAuthorizationCode_InsuranceCarrier2 { get => Get<string>(); set => Set(value); }
        public string PriorAuthorizationCode_InsuranceCarrier3 { get => Get<string>(); set => Set(value); }

        /// <summary>
        /// True when the prior authorization codes are authorizations, false when they are
        /// referral numbers.
        /// </summary>
        public bool AuthReferralIndicator { get => Get<bool>(); set => Set(value); }

        public ListSuperbillStatus SuperbillStatus => GetRelated<ListSuperbillStatus>("SuperbillStatusUid");
        public Provider ReferringProvider => GetRelated<Provider>("ReferringProviderUid");
        /// <summary>
        /// Each rank calls GetRelated with its own key column, so an empty key for one rank does
        /// not affect the others.
        /// </summary>
        public AccountInsurance CurrentPrimaryAccountInsurance => GetRelated<AccountInsurance>("CurrentPrimaryAccountInsuranceUid");
        public AccountInsurance CurrentSecondaryAccountInsurance => GetRelated<AccountInsurance>("CurrentSecondaryAccountInsuranceUid");
        public AccountInsurance CurrentTertiaryAccountInsurance => GetRelated<AccountInsurance>("CurrentTertiaryAccountInsuranceUid");

        /// <summary>
        /// Takes the first SuperbillAggregate whose SuperbillUid matches this claim, or null when
        /// there is none; any further matches are ignored.
        /// </summary>
        public SuperbillAggregate SuperbillAggregateSuperbill => GetRelatedList<SuperbillAggregate>("SuperbillUid").FirstOrDefault();
        /// <summary>
        /// Returns every diagnosis row of the claim, matched on SuperbillUid, as a list rather than
        /// a single object.
        /// </summary>
        public IEntityObjectList<SuperbillDiagnosis> SuperbillDiagnosisSuperbill => GetRelatedList<SuperbillDiagnosis>("SuperbillUid");
    }

    public class SuperbillFactory : ObjectFactory<Superbill>
    {
        public SuperbillFactory(ObjectContext context) : base(context) { }
    }
}
