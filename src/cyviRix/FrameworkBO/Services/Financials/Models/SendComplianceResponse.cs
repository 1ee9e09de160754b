namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// The clearinghouse's answer to a compliance request; callers only pass it through.
    /// </summary>
    public class SendComplianceResponse
    {
    }
}
