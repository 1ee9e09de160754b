namespace cyviRix.FrameworkBO.BatchProcessHandlers
{
    /// <summary>
    /// The batch processing service of an application server, and the running states it reports.
    /// </summary>
    public class BatchProcessService
    {
        /// <summary>
        /// How far the generate (detail) step of a batch process has got.
        /// </summary>
        public class BatchProcessServiceRunningStatus
        {
        }

        /// <summary>
        /// The running states of a batch process: its summary and its generate (detail) step.
        /// </summary>
        public class RunningStatuses
        {
        }
    }
}
