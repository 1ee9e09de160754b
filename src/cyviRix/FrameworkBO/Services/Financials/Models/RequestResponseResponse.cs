namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// The clearinghouse responses read from the transaction portal; callers only pass it through.
    /// </summary>
    public class RequestResponseResponse
    {
    }
}
