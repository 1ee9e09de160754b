/*
 * Holds a nested ChargeTicketType enum whose only value is Performed.
 */
namespace AppService.Core.Models.ChargeTicket
{
    public class ChargeTicketCategoryDetail
    {
        public enum ChargeTicketType
        {
            Performed
        }
    }
}
