using cyviRix.Framework.CustomAttributes;
using cyviRix.FrameworkBO.BatchProcessHandlers;
using System;
using static cyviRix.FrameworkBO.BatchProcessHandlers.BatchProcessService;

namespace cyviRix.FrameworkBO.Interfaces.ClientEndpoints
{
    /// <summary>
    /// 
    /// It is sometimes preferrable to use a public interface over a public abstract class when constructing a contract for
    /// the clearinghouse adapter.  The main reason (at this time) is because WCF does not have the notion of an abstract
    /// base class and binding.  Once an interface is defined, the contract can then be bound to an implementation, such
    /// as the WcfClientEndpointBase:
    /// 
    ///     //Contract binding
    ///     myEndpoint = new WcfClientEndpointBase&lt;IClaimClearinghousAdapter&gt;(connectionString);
    ///     
    /// This prevents intellisense from being enabled on the WCF client proxy, but it allows the implementation of any 
    /// newly created contract.
    /// 
    /// </summary>  
    [WcfDependencyInjection]
    public interface IBatchProcessClientEndpoint
    {
        /// <summary>
        /// Grab complete list of rows potentially affected by the generate, uses the batch process criteria.  Then,
        /// call each registered summary generator (each assigned to the new batch process), and collect a summary of
        /// the potential work to be done and any warnings or errors.
        /// </summary>
        /// <param name="batchProcessUid"></param>
        /// <param name="userUid"></param>
        void GenerateSummary(Guid batchProcessUid, Guid userUid);

        /// <summary>
        /// Starts the batch process, which will start the batching and create child tasks.
        /// </summary>
        /// <param name="batchProcessUid"></param>
        void GenerateDetail(Guid batchProcessUid);

        /// <summary>
        /// Can the user create a new batch process?
        /// </summary>
        /// <param name="batchProcessTypeUid">Uid of type of batch process</param>
        /// <returns></returns>
        bool CanCreateNew(Guid batchProcessTypeUid);

        /// <summary>
        /// Overall generate percentage.  Calculated from the batch tasks.
        /// </summary>
        /// <param name="batchProcessUid">Uid of batch process</param>
        /// <returns></returns>
        BatchProcessServiceRunningStatus GetGenerateDetailPercent(Guid batchProcessUid);

        /// <summary>
        /// Cancel the running (or failed) generate process.  Stops the generate batches so they don't
        /// execute any more, and also stops the batch processing service so it doesn't assign any new
        /// tasks.
        /// </summary>
        /// <param name="batchProcessUid"></param>
        void Cancel(Guid batchProcessUid);

        /// <summary>
        /// Get the running status of the batch process (summary) and the generate (detail) process.
        /// </summary>
        /// <param name="batchProcessUid"></param>
        /// <returns></returns>
        RunningStatuses GetRunningStatus(Guid batchProcessUid);

        /// <summary>
        /// Name of the server running the batch process
        /// </summary>
        /// <param name="batchProcessUid"></param>
        /// <returns></returns>
        string GetRunningApplicationServer(Guid batchProcessUid);

        /// <summary>
        /// Delete a specific existing batch process
        /// </summary>
        /// <param name="batchProcessUid">Uid of the batch process to be deleted</param>
        /// <param name="userUid">Uid of the user requesting the batch process to be deleted</param>
        /// <param name="workstationName">Name of the workstation the user is using.</param>
        void DeleteBatchProcess(Guid batchProcessUid, Guid userUid, string workstationName);

        /// <summary>
        /// Reset the failed batches in a specific batch process, putting them back into an unassigned state.  Only batches 
        /// that have failed can be reset.
        /// </summary>
        /// <param name="batchProcessUid"></param>
        void ResetBatchProcess(Guid batchProcessUid);

        /// <summary>
        /// Method to use for capturing and returning summary information for a new batch process, WITHOUT saving it.
        /// Only supported for clean installation type batch process.  Potentially used by the Queue Monitor.  This
        /// *should* only return a summary and will not save it to the database.
        /// </summary>
        /// <param name="batchProcessTypeUid">Uid of type of batch process.  Needs to be the 'clean install' type
        /// (otherwise, code should be based off an existing batchprocess).</param>
        /// <param name="parametersAsXml">parms in Xml format</param>
        /// <param name="userUid">user submitting the job</param>
        /// <returns>summary</returns>
        BatchProcessPreviewSummaryResult PreviewGenerateSummary(Guid batchProcessTypeUid, string parametersAsXml, Guid userUid);
        

    }
}
