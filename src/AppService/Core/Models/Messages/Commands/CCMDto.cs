/*
 * Billing data for a message: billing provider, logged minutes and approval, CCM and CPO flags,
 * and complex decision making.
 */
namespace AppService.Core.Models.Messages.Commands
{
    public class CCMDto
    {
        public string BillingProvider { get; set; }
        public int LoggedMinutes { get; set; }
        public bool MinutesApproved { get; set; }
        public bool IsCcm { get; set; }
        public bool IsCpo { get; set; }
        public bool ComplexDecisionMaking { get; set; }
    }
}
