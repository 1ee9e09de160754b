/*
 * One patient's group of queued prescriptions: patient and provider ids, age and display name as
 * strings, an EPCS flag, a collapsed flag, the oldest queued time, two totals and the item list.
 * The totals and the oldest time are stored values, not computed from RxWorkflowQueueItems, which
 * starts empty.
 */
using System;
using System.Collections.Generic;

namespace AppService.Core.Models.RxWorkflow
{
    public class RxWorkflowQueueDto
    {
        public Guid? PatientId { get; set; }
        public Guid? ProviderId { get; set; }
        public string PatientAge { get; set; }
        public string PatientDisplayName { get; set; }
        public bool ContainsEPCSItems { get; set; }
        public bool AreQueuedItemsCollapsed { get; set; }
        public DateTime OldestRxWorkflowQueuedDateTime { get; set; }
        public int TotalNumberOfPrescriptions { get; set; }
        public int TotalNumberOfPrescriptionsReadyToPrescribe { get; set; }

        public List<RxWorkflowQueueItemDto> RxWorkflowQueueItems { get; set; } = new List<RxWorkflowQueueItemDto>();
    }
}
