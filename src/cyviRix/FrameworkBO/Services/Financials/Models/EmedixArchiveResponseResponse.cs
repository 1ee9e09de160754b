namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// The transaction portal's answer to a response archive request; callers only pass it through.
    /// </summary>
    public class EmedixArchiveResponseResponse
    {
    }
}
