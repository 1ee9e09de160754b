namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// A request for one file from the transaction portal; callers only pass it through.
    /// </summary>
    public class RequestFileRequest
    {
    }
}
