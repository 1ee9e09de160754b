/*
 * AutoMapper profile that registers one map, from MedicalDeviceDto to PatientMedicalDeviceDto,
 * with AutoMapper's default name-matching conventions.
 */
using AutoMapper;
using AppService.Core.Models.History;
using AppService.Core.Models.FND.History;

namespace cyviRix.FrameworkBO.FND.History.MedicalDevice
{
    public class PatientMedicalDeviceMapper : Profile
    {
        public PatientMedicalDeviceMapper()
        {
            this.CreateMap<MedicalDeviceDto, PatientMedicalDeviceDto>();
        }      
    }
}
