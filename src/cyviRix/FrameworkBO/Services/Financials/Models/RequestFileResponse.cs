namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// One file read from the transaction portal; callers only pass it through.
    /// </summary>
    public class RequestFileResponse
    {
    }
}
