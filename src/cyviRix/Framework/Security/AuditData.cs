namespace cyviRix.Framework.Security
{
    /// <summary>
    /// Who and where a call is made from, for the audit that the call writes.
    /// </summary>
    public class AuditData
    {
    }
}
