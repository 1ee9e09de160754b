namespace cyviRix.FrameworkBO.Interfaces
{
    /// <summary>
    /// Addresses on the Mobile API gateway: the gateway itself, and the patient portal pages of a
    /// practice's client ID. Each is empty when the gateway is not configured.
    /// </summary>
    public interface IMobileUtil
    {
        string GetGatewayUrl();

        string GetFriendlyStatementLoginUrl(string clientId);

        string GetFriendlyOptOutEmailUrl(string clientId);

        string GetBasePatientPortalUrl(string clientId);
    }
}
