namespace cyviRix.FrameworkBO.Util.DisclosureReason
{
    /// <summary>
    /// The values of a record disclosure audit to create.
    /// </summary>
    public class RecordDisclosureAuditCreationData
    {
    }
}
