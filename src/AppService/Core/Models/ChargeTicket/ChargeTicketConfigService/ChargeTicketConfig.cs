/*
 * Declares a charge ticket configuration class that has no members.
 */
namespace AppService.Core.Models.ChargeTicket.ChargeTicketConfigService
{
    public class ChargeTicketConfig
    {
    }
}
