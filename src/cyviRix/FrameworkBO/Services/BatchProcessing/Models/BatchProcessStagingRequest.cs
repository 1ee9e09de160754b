namespace cyviRix.FrameworkBO.Services.BatchProcessing.Models
{
    /// <summary>
    /// A request to stage the detail rows of a batch process; callers only pass it through.
    /// </summary>
    public class BatchProcessStagingRequest
    {
    }
}
