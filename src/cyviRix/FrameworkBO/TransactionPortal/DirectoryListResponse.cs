namespace cyviRix.FrameworkBO.TransactionPortal
{
    /// <summary>
    /// A listing of files on the Emedix transaction portal; callers only pass it through.
    /// </summary>
    public class DirectoryListResponse
    {
    }
}
