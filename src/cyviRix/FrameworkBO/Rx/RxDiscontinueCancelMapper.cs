using AppService.Core.Models.Common;
using AutoMapper;
using cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.Rx
{
    /// <summary>
    /// The pharmacy of a prescription as the discontinue/cancel list shows it: its ids, name and
    /// state.
    /// </summary>
    public class RxDiscontinueCancelMapper : Profile
    {
        public RxDiscontinueCancelMapper()
        {
            CreateMap<ListPharmacy, PharmacyDto>()
                .ForMember(d => d.Id, o => o.MapFrom(s => s.PharmacyUid))
                .ForMember(d => d.PharmacyId, o => o.MapFrom(s => s.PharmacyUid))
                .ForMember(d => d.Name, o => o.MapFrom(s => s.Name))
                .ForMember(d => d.Inactive, o => o.MapFrom(s => s.Inactive))
                .ForMember(d => d.IsMailOrder, o => o.MapFrom(s => s.MasterPharmacy != null && s.MasterPharmacy.MailOrderEnabled))
                .ForAllOtherMembers(o => o.Ignore());
        }
    }
}
