/*
 * Defines an AutoMapper profile that maps ListHistoryGroup to HistoryGroupDto. The DTO's Name is
 * taken from EffectiveName, and its HistoryGroupId is filled by a private helper.
 */
using System;
using System.Linq.Expressions;

using AutoMapper;

using AppService.Core.Models.FND.History;

using cyviRix.Prm.BusinessObject;

using FndHist = cyviRix.Prm.BusinessObject;

namespace cyviRix.FrameworkBO.FND.History
{
    public class FndPatientHistoryLinearMapper : Profile
    {
        public FndPatientHistoryLinearMapper()
        {
            CreateMap<ListHistoryGroup, HistoryGroupDto>()
                .ForMember(d => d.Name, o => o.MapFrom(s => s.EffectiveName))
                .ForMember(d => d.HistoryGroupId, o => o.MapFrom(
                    s => GetHistoryGroupId(s)));
        }

        /// <summary>
        /// Returns HistoryGroupUid, or Guid.Empty when the source group is null.
        /// </summary>
        private Guid GetHistoryGroupId(ListHistoryGroup lhg)
        {
            if (lhg != null)
            {
                return lhg.HistoryGroupUid;
            }
            else
            {
                return Guid.Empty;
            }
        }
    }
}
