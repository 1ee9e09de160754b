/*
 * Holds one eligibility request and its response: the status, the appointment it was made for, the
 * request date, the member and subscriber IDs, the other-payer type code, and the benefit amounts.
 * The amounts cover copays, in- and out-of-network coinsurance, and deductible, met and remaining
 * values. Every amount has a plain decimal property and a nullable twin over the same column, and
 * values pass through the base entity's Get and Set.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    public partial class EligibilityRequest : EntityObject
    {
        public EligibilityRequest(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid EligibilityRequestUid { get => Get<Guid>(); set => Set(value); }
        public Guid EligibilityStatusUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>The appointment the request was made for; the queue shows its latest request.</summary>
        public Guid AppointmentUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// RequestDate is a plain DateTime with no nullable twin, unlike the amounts below.
        /// </summary>
        public DateTime RequestDate { get => Get<DateTime>(); set => Set(value); }
        /// <summary>The plan member ID the request asked about.</summary>
        public string MemberID { get => Get<string>(); set => Set(value); }
        /// <summary>The subscriber ID and other-payer insurance type code of the response.</summary>
        public string SubscriberID { get => Get<string>(); set => Set(value); }
        public string OtherPayerTypeCode { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Each pair from here down shares one column. The plain property reads it as decimal and
        /// the Null variant reads it as decimal?, so code that needs an empty amount to show as
        /// null uses the Null variant.
        /// </summary>
        public decimal CopayPrimary { get => Get<decimal>(); set => Set(value); }
        public decimal? CopayPrimaryNull { get => Get<decimal?>("CopayPrimary"); set => Set(value, "CopayPrimary"); }
        public decimal CopaySpecialist { get => Get<decimal>(); set => Set(value); }
        public decimal? CopaySpecialistNull { get => Get<decimal?>("CopaySpecialist"); set => Set(value, "CopaySpecialist"); }
        public decimal CopayOther { get => Get<decimal>(); set => Set(value); }
        public decimal? CopayOtherNull { get => Get<decimal?>("CopayOther"); set => Set(value, "CopayOther"); }
        public decimal InNetworkCoinsurance { get => Get<decimal>(); set => Set(value); }
        public decimal? InNetworkCoinsuranceNull { get => Get<decimal?>("InNetworkCoinsurance"); set => Set(value, "InNetworkCoinsurance"); }
        public decimal OutNetworkCoinsurance { get => Get<decimal>(); set => Set(value); }
        public decimal? OutNetworkCoinsuranceNull { get => Get<decimal?>("OutNetworkCoinsurance"); set => Set(value, "OutNetworkCoinsurance"); }
        /// <summary>
        /// Met, Remaining and Deductible are separate columns, and nothing here derives one from
        /// another. For example, Remaining is not computed as Deductible minus Met; it is read as
        /// stored.
        /// </summary>
        public decimal InNetworkMet { get => Get<decimal>(); set => Set(value); }
        public decimal? InNetworkMetNull { get => Get<decimal?>("InNetworkMet"); set => Set(value, "InNetworkMet"); }
        public decimal InNetworkRemaining { get => Get<decimal>(); set => Set(value); }
        public decimal? InNetworkRemainingNull { get => Get<decimal?>("InNetworkRemaining"); set => Set(value, "InNetworkRemaining"); }
        public decimal InNetworkDeductible { get => Get<decimal>(); set => Set(value); }
        public decimal? InNetworkDeductibleNull { get => Get<decimal?>("InNetworkDeductible"); set => Set(value, "InNetworkDeductible"); }
        /// <summary>
        /// The out-of-network group mirrors the in-network one column for column.
        /// </summary>
        public decimal OutNetworkMet { get => Get<decimal>(); set => Set(value); }
        public decimal? OutNetworkMetNull { get => Get<decimal?>("OutNetworkMet"); set => Set(value, "OutNetworkMet"); }
        public decimal OutNetworkRemaining { get => Get<decimal>(); set => Set(value); }
        public decimal? OutNetworkRemainingNull { get => Get<decimal?>("OutNetworkRemaining"); set => Set(value, "OutNetworkRemaining"); }
        public decimal OutNetworkDeductible { get => Get<decimal>(); set => Set(value); }
        public decimal? OutNetworkDeductibleNull { get => Get<decimal?>("OutNetworkDeductible"); set => Set(value, "OutNetworkDeductible"); }
    }

    public class EligibilityRequestFactory : ObjectFactory<EligibilityRequest>
    {
        public EligibilityRequestFactory(ObjectContext context) : base(context) { }
    }
}
