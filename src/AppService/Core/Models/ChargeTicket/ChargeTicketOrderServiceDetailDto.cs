/*
 * A DTO with no members that implements the empty IChargeTicketProcItemDto interface.
 */
namespace AppService.Core.Models.ChargeTicket
{
    public class ChargeTicketOrderServiceDetailDto : IChargeTicketProcItemDto
    {
    }
}
