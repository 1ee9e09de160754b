namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// The result of a connection check against the transaction portal; callers only pass it through.
    /// </summary>
    public class IsConnectedResponse
    {
    }
}
