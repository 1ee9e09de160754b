namespace cyviRix.FrameworkBO.Services.Financials.Models
{
    /// <summary>
    /// The connection settings of the Emedix transaction portal for one clearinghouse; callers only pass it through.
    /// </summary>
    public class EmedixTransactionPortalSettings
    {
    }
}
