namespace cyviRix.FrameworkBO.Util
{
    /// <summary>
    /// The summary a batch process would produce, previewed from its parameters before anything is
    /// built.
    /// </summary>
    public interface IBatchProcessPreviewSummaryResult
    {
    }
}
