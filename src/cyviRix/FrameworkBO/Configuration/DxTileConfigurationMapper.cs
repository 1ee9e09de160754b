/*
 * Registers an AutoMapper profile that turns a ListDxTileConfiguration into a
 * DxTileConfigurationDto, copying its Uid into Pk and its Name, and leaving observationItemIds and
 * InstanceId unset.
 */
using AppService.Core.Models.Configuration;
using AutoMapper;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.Configuration
{
	public class DxTileConfigurationMapper : Profile
	{
		public DxTileConfigurationMapper()
		{
			CreateMap<ListDxTileConfiguration, DxTileConfigurationDto>()
				.ForMember(x => x.Pk, o => o.MapFrom(s => s.DxTileConfigurationUid))
				.ForMember(x => x.Name, o => o.MapFrom(s => s.Name))
				.ForMember(x => x.observationItemIds, o => o.Ignore())
				.ForMember(x => x.InstanceId, o => o.Ignore());
		}
	}
}
