namespace cyviRix.FrameworkBO.Services.IntegrationPartner.Interfaces
{
    /// <summary>
    /// What the mailboxes of an integration partner are created from.
    /// </summary>
    public class CreateMailboxArgs
    {
    }
}
