/*
 * Queue search over patient ids, with three booleans selecting unsent prescriptions, refill
 * messages and change messages.
 */
using System;
using System.Collections.Generic;

namespace AppService.Core.Models.RxWorkflow
{
    public class RxWorkflowQueueSearchDto
    {
        public List<Guid> PatientIds { get; set; }
        public bool ByUnsentPrescriptions { get; set; }
        public bool ByRefillMessages { get; set; }
        public bool ByChangeMessages { get; set; }
    }
}
