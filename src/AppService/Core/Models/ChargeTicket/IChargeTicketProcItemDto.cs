/*
 * Interface with no members; ChargeTicketOrderServiceDetailDto implements it as a marker.
 */
namespace AppService.Core.Models.ChargeTicket
{
    public interface IChargeTicketProcItemDto
    {
    }
}
