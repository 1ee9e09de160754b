namespace cyviRix.FrameworkBO.Util.DisclosureReason
{
    /// <summary>
    /// Why and to whom a printed chart is disclosed, for the disclosure audit.
    /// </summary>
    public class DiscloseAuditData
    {
    }
}
