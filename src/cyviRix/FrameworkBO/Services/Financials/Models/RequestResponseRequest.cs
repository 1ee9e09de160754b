namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// A request for the clearinghouse responses waiting on the transaction portal; callers only pass it through.
    /// </summary>
    public class RequestResponseRequest
    {
    }
}
