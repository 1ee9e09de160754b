namespace cyviRix.FrameworkBO.TransactionPortal
{
    /// <summary>
    /// One detail line of a clearinghouse response; callers only pass it through.
    /// </summary>
    public class ResponseDetail
    {
    }
}
