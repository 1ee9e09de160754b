namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// A claim file to send to the transaction portal; callers only pass it through.
    /// </summary>
    public class SendFileRequest
    {
    }
}
