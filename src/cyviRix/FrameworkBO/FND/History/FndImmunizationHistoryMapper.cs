/*
 * AutoMapper profile that maps an immunization history entity to its DTO. Each Uid field of the
 * entity is mapped to an Id member of the DTO.
 */
using System;
using AppService.Core.Models.FND.History;
using AppService.Frameworks.Core.Extensions;
using AutoMapper;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.FND.History
{
    /// <summary>
    /// Immunization history entries as the FND history tile shows them.
    /// </summary>
    public class FndImmunizationHistoryMapper : Profile
    {
        public FndImmunizationHistoryMapper()
        {
            // The entry's own uid is cast to Guid?, so it is always set. ProcedureId is read
            // through the linked VisitProcedure and is null when none is linked. AdministeredDate
            // is null when the entity's date has no value. Members without a rule map by matching
            // names.
            CreateMap<ImmunizationHistory, ImmunizationHistoryDto>()
                .ForMember(d => d.ImmunizationHistoryId, o => o.MapFrom(s => (Guid?)s.ImmunizationHistoryUid))
                .ForMember(d => d.VisitId, o => o.MapFrom(s => s.VisitUid.AsNullable()))
                .ForMember(d => d.VaccineId, o => o.MapFrom(s => s.VaccineUid.AsNullable()))
                .ForMember(d => d.TypeofVaccineId, o => o.MapFrom(s => s.TypeofVaccineUid.AsNullable()))
                .ForMember(d => d.ProcedureId, o => o.MapFrom(s => s.VisitProcedure == null ? null : s.VisitProcedure.ProcedureUid.AsNullable()))
                .ForMember(d => d.AdministeredDate, o => o.MapFrom(s => s.AdministeredDateTime.HasValue ? s.AdministeredDateTime.Value : (DateTime?)null))
                .ForMember(d => d.ImmzRefusalId, o => o.MapFrom(s => s.ImmzRefusalUid.AsNullable()))
                .ForMember(d => d.ImmzCompletionId, o => o.MapFrom(s => s.ImmzCompletionUid.AsNullable()));
        }
    }
}
