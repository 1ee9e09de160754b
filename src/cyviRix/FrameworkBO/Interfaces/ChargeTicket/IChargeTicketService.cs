/*
 * Declares the charge ticket service contract. Three readers return category details built from
 * GetDetailsArgs for different ticket views, and further members add or delete a visit procedure
 * or fetch one procedure's detail. Every member runs against a caller-supplied ObjectContext.
 */
using System.Collections.Generic;
using AppService.Core.Models.ChargeTicket;
using Neo.Core;
using cyviRix.FrameworkBO.Interfaces.ChargeTicket.ChargeTicketServiceArguments;

namespace cyviRix.FrameworkBO.Interfaces.ChargeTicket
{
    public interface IChargeTicketService
    {
        IEnumerable<ChargeTicketCategoryDetail> GetSOChargeTicket(ObjectContext objectContext, GetDetailsArgs args);
        IEnumerable<ChargeTicketCategoryDetail> GetSPChargeTicket(ObjectContext objectContext, GetDetailsArgs args);
        IEnumerable<ChargeTicketCategoryDetail> GetVisitCheckoutChargeTicket(ObjectContext objectContext, GetDetailsArgs args);

        /// <summary>
        /// This is the only member that also takes the current user's token type.
        /// </summary>
        ChargeTicketAddProcedureResult AddVisitProcedure(ObjectContext objectContext, AddVisitProcedureArgs args, AppService.Core.Models.Security.TokenType currentUserTokenType);

        ChargeTicketDeleteProcedureResult DeleteVisitProcedure(ObjectContext objectContext, DeleteVisitProcedureArgs args);

        /// <summary>
        /// Shares its signature with IChargeTicketRepository.GetChargeTicketProcedureDetail.
        /// </summary>
        ChargeTicketDetailDto GetChargeTicketProcedureDetail(ObjectContext objectContext, System.Guid procedureUid);
    }
}
