namespace cyviRix.FrameworkBO.WebServices.RestClients.EKOS
{
    /// <summary>
    /// The EKOS partner a practice publishes to: the partner and client ids that go into every
    /// resource path, the Corepoint endpoint the requests are posted to, and whether the TEST
    /// environment is used.
    /// </summary>
    public class EKOSIntegrationPartner
    {
        public string PartnerID { get; set; }

        public string ClientID { get; set; }

        public string CorepointURL { get; set; }

        public bool TestMode { get; set; }
    }
}
