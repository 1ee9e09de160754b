/*
 * One queued prescription: medication sig, visit, provider, supervising provider, site and
 * workflow status ids, a Medid number, EPCS and ready flags, and its queued time. None of the
 * Guids are nullable, so an absent id reads as Guid.Empty.
 */
using System;

namespace AppService.Core.Models.RxWorkflow
{
    public class RxWorkflowQueueItemDto
    {
        public Guid MedicationSigId { get; set; }
        public Guid VisitId { get; set; }
        public Guid ProviderId { get; set; }
        public Guid SupervisingProviderId { get; set; }
        public Guid ServiceSiteId { get; set; }
        public Guid RxWorkflowStatusId { get; set; }
        public int Medid { get; set; }
        public bool IsEPCS { get; set; }
        public bool IsReadyToPrescribe { get; set; }
        public DateTime RxWorkflowQueuedDateTime { get; set; }
    }
}
