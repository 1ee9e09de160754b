/*
 * Carries one charge ticket's provider, patient, ticket type and current user's token type, with
 * IsPerformed derived from the type rather than stored.
 */
using System;
using AppService.Core.Models.ChargeTicket;
using AppService.Core.Models.Security;

namespace cyviRix.FrameworkBO.ChargeTicket
{
    public class ChargeTicketInfo
    {
        public Guid Id { get; set; }
        public Guid ProviderId { get; set; }

        public string ProviderName { get; set; }
        public string PatientName { get; set; }
        public Guid PatientId { get; set; }
        public ChargeTicketCategoryDetail.ChargeTicketType TicketType { get; set; }
        /// <summary>
        /// Computed on every read, so it follows any later change to TicketType and cannot be set
        /// by itself.
        /// </summary>
        public bool IsPerformed
        {
            get
            {
                return TicketType == ChargeTicketCategoryDetail.ChargeTicketType.Performed;
            }
        }
        public TokenType CurrentUserTokenType { get; set; }

    }
}
