namespace cyviRix.FrameworkBO.TransactionPortal
{
    /// <summary>
    /// A clearinghouse response read from the Emedix transaction portal; callers only pass it through.
    /// </summary>
    public class Response
    {
    }
}
