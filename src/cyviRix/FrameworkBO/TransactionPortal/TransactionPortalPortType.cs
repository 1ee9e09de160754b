namespace cyviRix.FrameworkBO.TransactionPortal
{
    /// <summary>
    /// The service contract of the Emedix transaction portal (SOAP) client; callers only pass it through.
    /// </summary>
    public interface TransactionPortalPortType
    {
    }
}
