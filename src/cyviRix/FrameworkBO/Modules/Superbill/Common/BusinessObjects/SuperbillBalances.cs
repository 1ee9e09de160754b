namespace cyviRix.FrameworkBO.Modules.Superbill.Common.BusinessObjects
{
    /// <summary>
    /// The balances of a superbill, kept per liability.
    /// </summary>
    public partial class SuperbillBalances
    {
        public class Liability
        {
            /// <summary>
            /// Who a balance is owed by; the numbers are those stored in the ledger's liability
            /// columns.
            /// </summary>
            public enum LiabilityTypes
            {
                Patient = 1,
                PrimaryInsurance = 2,
                SecondaryInsurance = 3,
                TertiaryInsurance = 4
            }
        }
    }
}
