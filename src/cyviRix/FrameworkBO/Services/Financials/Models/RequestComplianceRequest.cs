namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// A compliance request for the clearinghouse; callers only pass it through.
    /// </summary>
    public class RequestComplianceRequest
    {
    }
}
