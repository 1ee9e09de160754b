using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    /// <summary>
    /// An insurance policy used by an account, in its billing order.
    /// </summary>
    public partial class AccountInsurance : EntityObject
    {
        public AccountInsurance(DataRow row, ObjectContext context) : base(row, context) { }

        public Guid AccountInsuranceUid { get => Get<Guid>(); set => Set(value); }
        public Guid AccountUid { get => Get<Guid>(); set => Set(value); }
        /// <summary>1 for the primary insurance, 2 for the secondary…</summary>
        public int Priority { get => Get<int>(); set => Set(value); }
        public Guid PersonInsurancePlanUid { get => Get<Guid>(); set => Set(value); }

        public PersonInsurancePlan PersonInsurancePlan => GetRelated<PersonInsurancePlan>("PersonInsurancePlanUid");
    }

    public class AccountInsuranceFactory : ObjectFactory<AccountInsurance>
    {
        public AccountInsuranceFactory(ObjectContext context) : base(context) { }
    }
}
