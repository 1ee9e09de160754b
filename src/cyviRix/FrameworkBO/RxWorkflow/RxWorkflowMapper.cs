/*
 * AutoMapper profile that turns one row of the queue view into two shapes: a patient-level queue
 * header and a single queue item. Id members are read from the matching Uid columns. The header's
 * ignored members are computed afterwards by the grouping code, not copied from the row.
 */
using cyviRix.Prm.BusinessObject;
using AppService.Core.Models.RxWorkflow;
using AutoMapper;

namespace cyviRix.FrameworkBO.RxWorkflow
{
    public class RxWorkflowMapper : Profile
    {
        public RxWorkflowMapper()
        {
            // Every ignored member here is a per-patient total or display value that a single row
            // cannot supply.
            CreateMap<ViewRxWorkflowQueue2, RxWorkflowQueueDto>()
                .ForMember(d => d.ContainsEPCSItems, o => o.Ignore())
                .ForMember(d => d.PatientId, o => o.MapFrom(s => s.PatientUid))
                .ForMember(d => d.ProviderId, o => o.MapFrom(s => s.ProviderUid))
                .ForMember(d => d.PatientAge, o => o.Ignore())
                .ForMember(d => d.PatientDisplayName, o => o.Ignore())
                .ForMember(d => d.AreQueuedItemsCollapsed, o => o.Ignore())
                .ForMember(d => d.OldestRxWorkflowQueuedDateTime, o => o.Ignore())
                .ForMember(d => d.RxWorkflowQueueItems, o => o.Ignore())
                .ForMember(d => d.TotalNumberOfPrescriptions, o => o.Ignore())
                .ForMember(d => d.TotalNumberOfPrescriptionsReadyToPrescribe, o => o.Ignore());

            CreateMap<ViewRxWorkflowQueue2, RxWorkflowQueueItemDto>()
                .ForMember(d => d.MedicationSigId, o => o.MapFrom(s => s.MedicationSIGUid))
                .ForMember(d => d.VisitId, o => o.MapFrom(s => s.VisitUid))
                .ForMember(d => d.ProviderId, o => o.MapFrom(s => s.ProviderUid))
                .ForMember(d => d.RxWorkflowStatusId, o => o.MapFrom(s => s.RxWorkflowStatusUid))
                .ForMember(d => d.Medid, o => o.MapFrom(s => s.FdbMedid))
                .ForMember(d => d.ServiceSiteId, o => o.MapFrom(s => s.ServiceSiteUid))
                .ForMember(d => d.IsEPCS, o => o.MapFrom(s => s.DEAScheduleNull.HasValue ? s.DEASchedule > 0 : false))
                .ForMember(d => d.SupervisingProviderId, o => o.MapFrom(s => s.SupervisingProviderUid));
        }
    }
}
