using System;
using System.Collections.Generic;
using AppService.Core.Models.RxWorkflow;
using AppService.Frameworks.Validation;
using Neo.Core;

namespace cyviRix.FrameworkBO.Interfaces.RxWorkflow
{
    /// <summary>
    /// The Rx workflow queue (unsent prescriptions, refill and change requests), grouped by patient.
    /// </summary>
    public interface IRxWorkflowService
    {
        CommandResult<IList<RxWorkflowQueueDto>> GetRxWorkflowQueue(ObjectContext objectContext, IEnumerable<Guid> authorizedProviderIds, RxWorkflowQueueSearchDto searchDto);
    }
}
