namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// The application server's settings for the Mobile API: the gateway it registers with, the
    /// REST service it hosts (port, SSL, JWT) and the Azure relay options.
    /// </summary>
    public class MobileApiSettings
    {
        public string GatewayUrl { get; set; }

        public string ApiKey { get; set; }

        public string GatewayId { get; set; }

        public string GatewayApiKey { get; set; }

        public bool Ssl { get; set; }

        public string Server { get; set; }

        public string Database { get; set; }

        public string ServerHostName { get; set; }

        public string DefaultDomain { get; set; }

        public string JwtAudience { get; set; }

        public string JwtPrivateKey { get; set; }

        public int JwtTimeoutDays { get; set; }

        public int Port { get; set; }

        public int RenewalIntervalMinutes { get; set; }

        public bool EnableAzureRelay { get; set; }

        public string PracticeState { get; set; }

        public bool AzureRelayMonitorEnabled { get; set; }

        public string ServiceBusConnectivityMode { get; set; }
    }
}
