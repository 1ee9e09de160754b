namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// The outcome of a superbill balance writeoff; callers only pass it through.
    /// </summary>
    public class AR_SuperbillBalanceWriteoffResult
    {
    }
}
