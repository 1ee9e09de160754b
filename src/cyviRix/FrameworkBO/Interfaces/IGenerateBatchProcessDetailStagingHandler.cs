/*
 * Adds a staging step to batch detail generation. StagingBatchProcessDetail works against an
 * IDBContext with a staging request and a cancellation token and returns an ActionResult.
 * SetStatusAfterStaging takes a batch process, a stage action and the affected detail uids.
 */
using cyviRix.Framework.Interfaces;
using cyviRix.FrameworkBO.Services.BatchProcessing.Models;
using cyviRix.Prm.BusinessObject;
using System;
using System.Collections.Generic;
using System.Threading;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IGenerateBatchProcessDetailStagingHandler : IGenerateBatchProcessDetailHandlers
    {
        ActionResult StagingBatchProcessDetail(
             IDBContext dbContext
            , BatchProcessStagingRequest batchProcessStagingRequest
            , CancellationToken ct
        );

        void SetStatusAfterStaging(BatchProcess batchProcess, string stageAction, ICollection<Guid> batchProcessDetailUids);
    }
}
