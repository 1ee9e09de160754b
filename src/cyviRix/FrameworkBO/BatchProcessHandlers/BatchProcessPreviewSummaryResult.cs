using cyviRix.FrameworkBO.Util;

namespace cyviRix.FrameworkBO.BatchProcessHandlers
{
    /// <summary>
    /// The previewed summary of a batch process, as handed to the client.
    /// </summary>
    public class BatchProcessPreviewSummaryResult : IBatchProcessPreviewSummaryResult
    {
    }
}
