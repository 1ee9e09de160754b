using cyviRix.Prm.BusinessObject;
using System.Collections.Generic;
using Neo.Core;
using System;
using AppService.Core.Models.ChargeTicket;
using cyviRix.Framework.Context;
using cyviRix.FrameworkBO.ChargeTicket;
using AppService.Core.Models.FND.History;
using AppService.Core.Models.ChargeTicket.ChargeTicketConfigService;
using AppService.Core.Models.Security;

namespace cyviRix.FrameworkBO.Interfaces.ChargeTicket
{
    /// <summary>
    /// Repository contract behind the charge ticket service. Every member that reads or writes data
    /// takes the caller's ObjectContext, so all work in one request shares a single unit of work.
    /// </summary>
    public interface IChargeTicketRepository
    {
        #region === GET ===
        /// <summary>
        /// Use Service Order categories and rules to retrieve the list of categories without anything
        /// being hidden by other conditions. 
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="chargeTicketInfo"></param>
        /// <returns></returns>
        IList<ChargeTicketCategoryDetail> GetCategoriesForChargeTicketSO(ObjectContext objectContext, ChargeTicketInfo chargeTicketInfo);

        /// <summary>
        /// Use Service Performed categories and rules to retrieve the list of categories without anything
        /// being hidden by other conditions. 
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="chargeTicketInfo"></param>
        /// <returns></returns>
        IList<ChargeTicketCategoryDetail> GetCategoriesForChargeTicketSP(ObjectContext objectContext, ChargeTicketInfo chargeTicketInfo);

        /// <summary>
        /// Get Charge Ticket information based on whether the charge ticket being viewed is being displayed for 
        /// Insurance Coverage or not
        /// </summary>
        /// <param name="objectContext"></param>
        /// <param name="user"></param>
        /// <param name="visitUid"></param>
        /// <param name="chargeTicketType"></param>
        /// <param name="currentUserTokenType"></param>
        /// <returns></returns>
        ChargeTicketInfo GetChargeTicketInfo(ObjectContext objectContext, CurrentUserDto user, Guid visitUid, ChargeTicketCategoryDetail.ChargeTicketType chargeTicketType, TokenType currentUserTokenType);

        /// <summary>
        /// The findControlId names the provider's most-frequently-used procedure list to read, the
        /// same key UpdateMfuMruListForUser writes under.
        /// </summary>
        IList<ChargeTicketDetailDto> GetProviderMfuProcedures(ObjectContext objectContext, string findControlId, ChargeTicketInfo chargeTicketInfo, ChargeTicketConfig chargeTicketConfig);
        IList<ChargeTicketDetailDto> GetPatientProcedures(ObjectContext objectContext, ChargeTicketInfo chargeTicketInfo, ChargeTicketConfig chargeTicketConfig);

        /// <summary>
        /// Two overloads accept either full procedure details or bare proc items, so both the
        /// ticket display path and the panel expansion path can attach vaccine type data.
        /// </summary>
        void AddProcedureTypeOfVaccines(ObjectContext objectContext, IEnumerable<ChargeTicketDetailDto> procedureDetails);
        void AddProcedureTypeOfVaccines(ObjectContext objectContext, IEnumerable<IChargeTicketProcItemDto> procItems);
        ProcedureTypeofVaccineDto GetProcedureTypeOfVaccines(ObjectContext objectContext, Guid procedureUid);
        #endregion



        #region For use by ChargeTicketService - Begin
        ChargeTicketDetailDto GetChargeTicketProcedureDetail(ObjectContext objectContext, Guid procedureUid);
        /// <summary>
        /// Returns the provider Guid that new visit procedures are credited to, chosen from the
        /// current user and the visit.
        /// </summary>
        Guid DetermineProviderForAddVisitProcedures(ObjectContext objectContext, CurrentUserDto user, Guid visitUid);
        /// <summary>
        /// The findControlId must match the one passed to GetProviderMfuProcedures, or the updated
        /// list is never read back.
        /// </summary>
        void UpdateMfuMruListForUser(ObjectContext objectContext, Guid providerUid, string findControlId, IList<Guid> procedureIds, TokenType currentUserTokenType);

        /// <summary>
        /// Takes no ObjectContext, so it builds a detail from the item's own values without reading
        /// data.
        /// </summary>
        ChargeTicketDetailDto CreateChargeTicketProcedureDetailFromProcItem(IChargeTicketProcItemDto item);
        List<IChargeTicketProcItemDto> GetProceduresForPanel(ObjectContext objectContext, Guid procedurePanelUid);
        /// <summary>
        /// Returns live ORM rows for one category rather than DTOs; changes to them belong to the
        /// caller's context.
        /// </summary>
        IEntityObjectList<RelChargeTicketSP> GetRelChargeTicketSPRows(ObjectContext objectContext, ChargeTicketCategoryDetail category);
        IEntityObjectList<RelChargeTicketSO> GetRelChargeTicketSORows(ObjectContext objectContext, ChargeTicketCategoryDetail category);
        #endregion For use by ChargeTicketService - End





    }
}
