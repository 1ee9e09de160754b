/*
 * Extends the batch process handlers with two operations: generating batch process details for a
 * user, and previewing a summary from a batch process type and XML parameters. Both accept a
 * CancellationToken.
 */
using System;
using System.Threading;
using cyviRix.FrameworkBO.Util;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.Interfaces
{
    public interface IGenerateBatchProcessDetailHandlers : IBatchProcessHandlers
    {
        void GenerateBatchProcessDetail(BatchProcess batchProcess, Guid userUid, CancellationToken ct);
        IBatchProcessPreviewSummaryResult PreviewGenerateSummary(ListBatchProcessType batchProcessType, string parametersAsXml, Guid userUid, CancellationToken ct);
    }
}
