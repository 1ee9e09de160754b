/*
 * Registers an AutoMapper profile that maps visit note summary business objects to their DTOs,
 * copying each Uid field into the matching Id field and the other fields by name. AutoMapper reads
 * the map when the profile is added to its configuration, which runs the constructor.
 */
using AppService.Core.Models.AppointmentQueue;
using AppService.Core.Models.Appointments;
using AutoMapper;
using cyviRix.Prm.BusinessObject;
using Neo.Core;
using System;
using System.Linq;

namespace cyviRix.FrameworkBO.AppointmentQueue
{
    /// <summary>
    /// Visit Note Summary -> Visit Note Summary Data Model Profile Class to use for Mapping
    /// </summary>
    public class VisitNoteSummary : Profile
    {
        public VisitNoteSummary()
        {
            // The source type is qualified with its namespace because this profile class is also
            // named VisitNoteSummary, and the bare name would mean the profile itself.
            CreateMap<Prm.BusinessObject.VisitNoteSummary, VisitNoteSummaryDto>()
                .ForMember(d => d.AppointmentId, o => o.MapFrom(s => s.AppointmentUid))
                .ForMember(d => d.ClinicalNoteType, o => o.MapFrom(s => s.ClinicalNoteType))
                .ForMember(d => d.ClinicalNoteTypeId, o => o.MapFrom(s => s.ClinicalNoteTypeUid))
                .ForMember(d => d.IsCompleted, o => o.MapFrom(s => s.IsCompleted))
                .ForMember(d => d.PatientId, o => o.MapFrom(s => s.PatientUid))
                .ForMember(d => d.PatientName, o => o.MapFrom(s => s.PatientName))
                .ForMember(d => d.VisitId, o => o.MapFrom(s => s.VisitUid))
                .ForMember(d => d.VisitDate, o => o.MapFrom(s => s.VisitDate)); // direct mapping from NeoDate to DateTime
        }
    }
}
