/*
 * Declares a charge ticket detail DTO class with no members.
 */
namespace AppService.Core.Models.ChargeTicket
{
    public class ChargeTicketDetailDto
    {
    }
}
