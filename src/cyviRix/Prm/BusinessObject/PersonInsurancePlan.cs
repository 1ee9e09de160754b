/*
 * Maps a person's insurance policy row to an entity holding the plan uid, a stored plan name and
 * the policy number, plus a factory bound to an object context.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// A person's insurance policy with a plan.
    /// </summary>
    public partial class PersonInsurancePlan : EntityObject
    {
        public PersonInsurancePlan(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid PersonInsurancePlanUid { get => Get<Guid>(); set => Set(value); }
        public Guid InsurancePlanUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>
        /// A column on this row; no plan object is looked up here, and nothing here keeps it in
        /// step with InsurancePlanUid.
        /// </summary>
        public string PlanName { get => Get<string>(); set => Set(value); }
        public string PolicyNumber { get => Get<string>(); set => Set(value); }
    }

    public class PersonInsurancePlanFactory : ObjectFactory<PersonInsurancePlan>
    {
        public PersonInsurancePlanFactory(ObjectContext context) : base(context) { }
    }
}
