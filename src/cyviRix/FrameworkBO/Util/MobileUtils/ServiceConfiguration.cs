using System.Collections.Generic;
using System.Linq;

namespace cyviRix.FrameworkBO.Util.MobileUtils
{
    /// <summary>
    /// The configuration of the hosted Mobile REST service: the practice client IDs it serves
    /// (keyed by lower-case client ID), its keys, gateway, JWT and relay settings.
    /// </summary>
    public class ServiceConfiguration
    {
        public Dictionary<string, RegisteredClientId> ClientIds { get; set; } = new Dictionary<string, RegisteredClientId>();

        /// <summary>
        /// The one client of a single-practice configuration; null when there is none.
        /// </summary>
        public RegisteredClientId SingleClientId => ClientIds.Values.FirstOrDefault();

        public string ApiKey { get; set; }

        public string ServerHostName { get; set; }

        public string DefaultDomain { get; set; }

        public string GatewayId { get; set; }

        public string GatewayApiKey { get; set; }

        public string GatewayUrl { get; set; }

        public string JwtAudience { get; set; }

        public string JwtPrivateKey { get; set; }

        public int JwtTimeoutDays { get; set; }

        public int Port { get; set; }

        public bool Ssl { get; set; }

        public string ServiceDescription { get; set; }

        public string ServiceDisplayName { get; set; }

        public string ServiceName { get; set; }

        public int RenewalIntervalMinutes { get; set; }

        public bool AzureRelayEnabled { get; set; }

        public string PracticeState { get; set; }

        public string RegisterCom { get; set; }

        public bool AzureRelayMonitorEnabled { get; set; }

        public string ServiceBusConnectivityMode { get; set; }

        public string RelayAuthIssuerName { get; set; }

        public string RelayAuthIssuerSecret { get; set; }

        public string RelayHostUrl { get; set; }

        /// <summary>
        /// A practice database the service answers for under its client ID.
        /// </summary>
        public class RegisteredClientId
        {
            public string ClientId { get; set; }

            public string CustomerName { get; set; }

            public string DatabaseName { get; set; }

            public string ServerName { get; set; }

            public bool ShouldRegisterWithGateway { get; set; }
        }
    }
}
