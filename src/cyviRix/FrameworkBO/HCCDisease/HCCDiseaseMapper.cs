using AppService.Core.Models.HCCDisease;
using AutoMapper;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.HCCDisease
{
    /// <summary>
    /// Diagnosis history rows and visit diagnoses as HCC inputs ("HCC" and the model category;
    /// none without a category) and as diagnoses.
    /// </summary>
    public class HCCDiseaseMapper : Profile
    {
        public HCCDiseaseMapper()
        {
            CreateMap<PatientProblemDiagnosisHistory, DxDto>()
                .ForMember(d => d.CodeDescription, o => o.MapFrom(s => s.Name))
                .ForMember(d => d.Code9, o => o.Ignore())
                .ForMember(d => d.LexicalCodeNull, o => o.Ignore());

            CreateMap<PatientProblemDiagnosisHistory, HCC_Dto>()
                .ForMember(d => d.Category, o => o.MapFrom(s => s.HccModelCatNull.HasValue ? "HCC" + s.HccModelCatNull.Value : null))
                .ForMember(d => d.Description, o => o.MapFrom(s => s.Name));

            CreateMap<VisitDiagnosis, HCC_Dto>()
                .ForMember(d => d.Category, o => o.MapFrom(s => s.HccModelCatNull.HasValue ? "HCC" + s.HccModelCatNull.Value : null))
                .ForMember(d => d.Description, o => o.MapFrom(s => s.Name));
        }
    }
}
