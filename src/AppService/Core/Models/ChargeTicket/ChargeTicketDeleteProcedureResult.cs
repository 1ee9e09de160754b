/*
 * Declares a procedure-delete result class that has no members.
 */
namespace AppService.Core.Models.ChargeTicket
{
    public class ChargeTicketDeleteProcedureResult
    {
    }
}
