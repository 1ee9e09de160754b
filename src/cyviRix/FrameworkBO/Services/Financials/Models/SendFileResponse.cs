namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// The transaction portal's answer to a sent file; callers only pass it through.
    /// </summary>
    public class SendFileResponse
    {
    }
}
