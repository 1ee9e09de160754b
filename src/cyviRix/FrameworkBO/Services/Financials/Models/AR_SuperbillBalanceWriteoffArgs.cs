namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// The superbill or procedure balances to write off; callers only pass it through.
    /// </summary>
    public class AR_SuperbillBalanceWriteoffArgs
    {
    }
}
