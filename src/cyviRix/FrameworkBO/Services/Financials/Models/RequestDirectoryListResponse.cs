namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// The transaction portal's list of waiting files; callers only pass it through.
    /// </summary>
    public class RequestDirectoryListResponse
    {
    }
}
