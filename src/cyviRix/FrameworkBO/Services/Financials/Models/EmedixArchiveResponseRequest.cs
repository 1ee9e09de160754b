namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// A request to archive a received response on the transaction portal; callers only pass it through.
    /// </summary>
    public class EmedixArchiveResponseRequest
    {
    }
}
