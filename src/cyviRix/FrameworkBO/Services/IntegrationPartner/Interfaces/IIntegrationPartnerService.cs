/*
 * Declares one operation that creates mailboxes from a CreateMailboxArgs object.
 */
namespace cyviRix.FrameworkBO.Services.IntegrationPartner.Interfaces
{
    public interface IIntegrationPartnerService
    {
        void CreateMailboxes(CreateMailboxArgs createMailboxArgs);
    }
}
