/*
 * AutoMapper profile mapping drug screening results and their alerts to the DTOs the client
 * receives.
 */
using AppService.Core.Models.Medication;
using AutoMapper;
using cyviRix.FrameworkBO.Util.RxFDB;

namespace cyviRix.FrameworkBO.DrugScreening
{
    /// <summary>
    /// Drug screening results as the client shows them.
    /// </summary>
    public class DrugScreeningMapper : Profile
    {
        public DrugScreeningMapper()
        {
            CreateMap<DrugScreeningResults, DrugScreeningResultDto>();
            // The alert's MedicationSIGUid has no same-named target, so it is mapped by an
            // explicit rule; other members map by matching names.
            CreateMap<DrugScreeningResults.Alert, DrugScreeningAlertDto>()
                .ForMember(d => d.MedicationSigId, o => o.MapFrom(s => s.MedicationSIGUid));
        }
    }
}
