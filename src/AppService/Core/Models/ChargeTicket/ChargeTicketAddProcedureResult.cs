/*
 * Declares a procedure-add result class that has no members.
 */
namespace AppService.Core.Models.ChargeTicket
{
    public class ChargeTicketAddProcedureResult
    {
    }
}
