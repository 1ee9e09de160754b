/*
 * Defines the AutoMapper maps between UI configuration rows and DTOs, with Pk matching
 * UIConfigurationUid in both directions. The row's Data string is parsed into a JObject for the
 * DTO, so Data that is not a JSON object makes that mapping throw.
 */
using AppService.Core.Models.Configuration;
using AutoMapper;
using cyviRix.Prm.BusinessObject;
using Newtonsoft.Json.Linq;

namespace cyviRix.FrameworkBO.Configuration
{
    public class UIConfigurationMapper : Profile
    {
        public UIConfigurationMapper()
        {
            // BusinessObject ==> Dto
            CreateMap<ListUIConfiguration, UIConfigurationDto>()
                .ForMember(x => x.Pk, o => o.MapFrom(s => s.UIConfigurationUid))
                .ForMember(x => x.Data, o => o.MapFrom(s => JObject.Parse(s.Data)))
            ;

            // Dto ==> BusinessObject
            CreateMap<UIConfigurationDto, ListUIConfiguration>(MemberList.Source)
                .ForMember(x => x.UIConfigurationUid, o => o.MapFrom(s => s.Pk))
                .DisableCtorValidation();
        }
    }
}
