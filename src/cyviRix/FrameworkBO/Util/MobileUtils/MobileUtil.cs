/*
 * Builds gateway and portal URLs and client IDs from the mobile API settings of the current server
 * runtime context, and assembles the ServiceConfiguration for the mobile WebAPI REST service. Two
 * services are shared across calls: the registration service supplies customer number,
 * test-license flag and per-database registration settings, and the runtime context repository
 * supplies the mobile settings. GetRegistrationInfos collects registration entries, and
 * CreateServiceConfiguration turns them into a client map keyed by lowercased client ID. It then
 * calls StandardizeServiceConfiguration, which may swap the single client's ID for the gateway ID
 * or a generated test ID. Client IDs come from the customer number, replaced by the gateway ID or
 * suffixed with "t" for test licenses.
 */
using cyviRix.Framework.Interfaces;
using cyviRix.FrameworkBO.Interfaces;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace cyviRix.FrameworkBO.Util.MobileUtils
{
    public class MobileUtil : IMobileUtil
    {
        private readonly IRegistrationSvc _registrationSvc;
        private readonly IServerRuntimeContextRepository _serverRuntimeContextRepository;

        /// <summary>
        /// Shared path segment placed between the gateway URL and the client ID in the opt-out
        /// link.
        /// </summary>
        public const string OPTOUTEMAIL_URL_CORE = "portal/v2/optoutemail";

        /// <summary>
        /// Default wiring with concrete services, used by the static GetClientIdFromPrm.
        /// </summary>
        public MobileUtil()
            : this(new global::FrameworkBO.WebServices.RegistrationSvc(), new cyviRix.Framework.Context.ServerRuntimeContextRepository())
        {
        }

        public MobileUtil(IRegistrationSvc registrationSvc, IServerRuntimeContextRepository serverRuntimeContextRepository)
        {
            _registrationSvc = registrationSvc;
            _serverRuntimeContextRepository = serverRuntimeContextRepository;
        }

        #region IMobileUtil Members

        public string GetGatewayUrl()
        {
            var mobileApiSettings = _serverRuntimeContextRepository.CurrentRuntimeContext.MobileAPISettings;

            var ret = mobileApiSettings.GatewayUrl;

            // Ensure url has a single "/" at the end
            if (string.IsNullOrEmpty(ret))
            {
                return string.Empty;
            }
            else if (ret.Substring(ret.Length - 1, 1) != "/")
            {
                ret += "/";
            }

            return ret;
        }

        public string GetFriendlyStatementLoginUrl(string clientId)
        {
            var mobileApiSettings = _serverRuntimeContextRepository.CurrentRuntimeContext.MobileAPISettings;

            // Gives an empty string unless both the gateway URL and the client ID are non-empty.
            if (string.IsNullOrEmpty(mobileApiSettings.GatewayUrl) || string.IsNullOrEmpty(clientId))
            {
                return string.Empty;
            }

            var ret = string.Format("{0}/portal/v2/viewstatements/{1}", mobileApiSettings.GatewayUrl, clientId);

            return ret;
        }

        public string GetFriendlyOptOutEmailUrl(string clientId)
        {
            var mobileApiSettings = _serverRuntimeContextRepository.CurrentRuntimeContext.MobileAPISettings;

            if (string.IsNullOrEmpty(mobileApiSettings.GatewayUrl) || string.IsNullOrEmpty(clientId))
            {
                return string.Empty;
            }

            var ret = string.Format("{0}/{1}/{2}", mobileApiSettings.GatewayUrl, OPTOUTEMAIL_URL_CORE, clientId);

            return ret;
        }

        /// <summary>
        /// Returns the base URL of the Portal (returns string.Empty if the Portal is not configured)
        /// </summary>
        /// <param name="clientId">ClientID to append as final path to base URI (can be empty)</param>
        /// <returns>The normalized URI of the Patient Portal</returns>
        public string GetBasePatientPortalUrl(string clientId)
        {
            var mobileApiSettings = _serverRuntimeContextRepository.CurrentRuntimeContext.MobileAPISettings;

            // As with the other portal links, an empty client ID also gives an empty string here.
            if (string.IsNullOrEmpty(mobileApiSettings.GatewayUrl) || string.IsNullOrEmpty(clientId))
            {
                return string.Empty;
            }

            var ret = string.Format("{0}/portal/home/{1}", mobileApiSettings.GatewayUrl, clientId);
            return ret;
        }
        #endregion

        /// <summary>
        /// Asks the gateway for the app service configuration of one client with a JSON GET that
        /// carries the API key header. Only a 200 OK response yields the AzureRelayAppServerUrl
        /// value from the dynamic JSON. Any other status gives an empty string.
        /// </summary>
        public string GetAppServerBaseUrl(string clientId)
        {
            using (var httpClient = new System.Net.Http.HttpClient())
            {
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                var mobileApiSettings = _serverRuntimeContextRepository.CurrentRuntimeContext.MobileAPISettings;
                var url = $"{mobileApiSettings.GatewayUrl}/api/appserviceconfig/{clientId}";
                var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
                request.Headers.Add("ApiKey", mobileApiSettings.ApiKey);

                var response = httpClient.SendAsync(request).Result;
                var responseContent = response.Content;
                // The body is read before the status is checked, but it is used only on 200 OK.
                var stringContent = responseContent.ReadAsStringAsync().Result;

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    dynamic config = Newtonsoft.Json.JsonConvert.DeserializeObject(stringContent);

                    return config["AzureRelayAppServerUrl"];
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the base URL of the Mobile WebAPI REST Service from the Job Server (returns string.Empty if the Portal is not configured)
        /// </summary>
        /// <param name="objectContext">The objectContext for the current server</param>
        /// <returns>The normalized URI of the Mobile WebAPI REST Service</returns>
        public string GetJobServerWebApiBaseUrl(Neo.Core.ObjectContext objectContext)
        {
            string ret = null;

            var appServerFactory = new Prm.BusinessObject.ListAppServerFactory(objectContext);
            // Search for the Job Server instead of embedding the machine name
            var jobApp = appServerFactory.FindFirst("Type = 'JobEngine'");
            if (jobApp != null)
            {
                var mobileSettings = _serverRuntimeContextRepository.CurrentRuntimeContext.MobileAPISettings;
                var port = (jobApp.Port + 2).ToString();
                var server = jobApp.AppServerName;
                ret = $"http{(mobileSettings.Ssl ? "s" : "")}://{server}:{port}";
            }

            // Null, not empty, is returned when no job engine row exists.
            return ret;
        }

        public static string GetClientIdFromPrm(IDBContext context)
        {
            // The object context is opened only for the lookup and disposed before returning.
            using (var objectContext = context.GetObjectContext("GetClientId", true))
            {
                var util = new MobileUtil();

                return util.GetClientId(objectContext);
            }
        }

        public string GetClientId(Neo.Core.ObjectContext objectContext)
        {
            var registrationInfo = _registrationSvc.GetRegistrationInfo(objectContext);

            var customerNumber = registrationInfo?.CustomerNumber;
            // Missing registration info counts as a test license with no customer number.
            var isTestLicense = registrationInfo == null || registrationInfo.TestLicense;

            var mobileApiSettings = _serverRuntimeContextRepository.CurrentRuntimeContext.MobileAPISettings;
            var gatewayId = mobileApiSettings?.GatewayId;

            return GetClientId(customerNumber, isTestLicense, gatewayId);
        }

        /// <summary>
        /// The gateway ID wins when it is non-blank and the customer number is blank, equals "test"
        /// in any case, or the license is a test license. Otherwise a test license appends "t".
        /// Examples: customer "12345" with test license and no gateway gives "12345t". Adding
        /// gateway "G1" gives "G1". A non-test "12345" stays "12345" even with a gateway.
        /// </summary>
        private string GetClientId(string customerNumber, bool isTestLicense, string gatewayId)
        {
            var clientId = customerNumber;

            if (!string.IsNullOrWhiteSpace(gatewayId) && (string.IsNullOrWhiteSpace(clientId) || clientId.Equals("test", StringComparison.CurrentCultureIgnoreCase) || isTestLicense))
            {
                clientId = gatewayId;
            }
            else if (isTestLicense)
            {
                clientId = GetTestClientId(clientId);
            }

            return clientId;
        }

        public string GetClientIdFromRegistrationInfo(RegistrationInfoDto registrationInfo)
        {
            // No gateway ID is passed, so here a test license always yields the customer number
            // plus "t".
            return GetClientId(registrationInfo.CustomerNumber, registrationInfo.IsTestLicense, null);
        }

        public string GetTestClientId(string customerNumber)
        {
            return customerNumber + "t";
        }

        /// <summary>
        /// Fewer than two parameters means one entry per job engine client of the runtime context.
        /// Otherwise parameters[0] and [1] are trimmed and used as server and database, with the
        /// job engine check overridden. If nothing is found, one fallback entry is built from the
        /// mobile settings, but only when gateway ID, server and database are all non-empty.
        /// </summary>
        public System.Collections.Generic.List<RegistrationInfoDto> GetRegistrationInfos(log4net.ILog logger, IServerRuntimeContext serverRuntimeContext, object[] parameters)
        {
            var ret = new System.Collections.Generic.List<RegistrationInfoDto>();

            if ((parameters == null) || (parameters.Length < 2))
            {
                ret = serverRuntimeContext.JobEngineClients.Select(x => GetRegistrationSettings(logger, x)).ToList();
            }
            else
            {
                var server = (parameters[0] as string).Trim();
                var database = (parameters[1] as string).Trim();
                var dbContext = new cyviRix.Framework.Context.DBContext(server, database);
                ret.Add(GetRegistrationSettings(logger, dbContext, overrideJobEngine: true));
            }

            if ((ret.Count == 0) && (serverRuntimeContext.MobileAPISettings != null))
            {
                var clientId = serverRuntimeContext.MobileAPISettings.GatewayId;
                var server = serverRuntimeContext.MobileAPISettings.Server;
                var database = serverRuntimeContext.MobileAPISettings.Database;

                if (!string.IsNullOrEmpty(clientId) && !string.IsNullOrEmpty(server) && !string.IsNullOrEmpty(database))
                {
                    ret.Add(new RegistrationInfoDto { CustomerNumber = clientId, ServerName = server, DatabaseName = database });
                }
            }

            return ret;
        }

        private RegistrationInfoDto GetRegistrationSettings(log4net.ILog logger, IDBContext dbContext, bool overrideJobEngine = false)
        {
            var ret = _registrationSvc.GetRegistrationSettings(dbContext, overrideJobEngine);

            var clientId = GetClientIdFromRegistrationInfo(ret);
            cyviRix.Framework.Util.Logging.LogMessage(logger, $"Found client ID for Mobile WebAPI REST Service: {clientId}");
            // This only logs; the entry is still returned and later marks
            // ShouldRegisterWithGateway false.
            if (!ret.IsJobEngineRunning)
            {
                cyviRix.Framework.Util.Logging.LogMessage(logger, $"Not running Mobile REST service for client ID: {clientId} because this app server is not the job engine");
            }

            return ret;
        }

        /// <summary>
        /// ToDictionary throws when two registrations give client IDs that differ only by case,
        /// since keys are lowercased. Both API keys are stored uppercased.
        /// </summary>
        public ServiceConfiguration CreateServiceConfiguration(MobileApiSettings mobileApiSettings, System.Collections.Generic.List<RegistrationInfoDto> registrationInfoDtos, log4net.ILog logger = null, global::FrameworkBO.MobileLogging.IMobileLog mobileLogger = null)
        {
            var ret = new ServiceConfiguration
            {
                // Clients may be looked up by client id or by customer name, so both are kept
                ClientIds = registrationInfoDtos.Select(x => new ServiceConfiguration.RegisteredClientId
                {
                    ClientId = GetClientIdFromRegistrationInfo(x),
                    CustomerName = x.CustomerName,
                    DatabaseName = x.DatabaseName,
                    ServerName = x.ServerName,
                    ShouldRegisterWithGateway = x.IsJobEngineRunning,
                })
                .ToDictionary(x => x.ClientId.ToLowerInvariant(), x => x),
                ApiKey = mobileApiSettings.ApiKey.ToUpper(),
                ServerHostName = mobileApiSettings.ServerHostName,
                DefaultDomain = mobileApiSettings.DefaultDomain,
                GatewayId = mobileApiSettings.GatewayId,
                GatewayApiKey = mobileApiSettings.GatewayApiKey.ToUpper(),
                GatewayUrl = mobileApiSettings.GatewayUrl,
                JwtAudience = mobileApiSettings.JwtAudience,
                JwtPrivateKey = mobileApiSettings.JwtPrivateKey,
                JwtTimeoutDays = mobileApiSettings.JwtTimeoutDays,
                Port = mobileApiSettings.Port,
                Ssl = mobileApiSettings.Ssl,
                ServiceDescription = string.Empty,
                ServiceDisplayName = string.Empty,
                ServiceName = string.Empty,
                // If we accidentally forgot to set renewal minutes, we don't want to just hang our system, so default to 10 minutes
                RenewalIntervalMinutes = (mobileApiSettings.RenewalIntervalMinutes == 0 ? 10 : mobileApiSettings.RenewalIntervalMinutes),
                AzureRelayEnabled = mobileApiSettings.EnableAzureRelay,
                PracticeState = mobileApiSettings.PracticeState,
                RegisterCom = string.Empty,
                AzureRelayMonitorEnabled = mobileApiSettings.AzureRelayMonitorEnabled,
                ServiceBusConnectivityMode = mobileApiSettings.ServiceBusConnectivityMode,
            };

            // Normalization runs last, with no relay override, so it can still rename the single
            // client entry built above.
            this.StandardizeServiceConfiguration(ret, null, logger: logger, mobileLogger: mobileLogger);

            return ret;
        }

        public void StandardizeServiceConfiguration(ServiceConfiguration configuration, RelayServerSettings relaySettingsOverride = null, log4net.ILog logger = null, global::FrameworkBO.MobileLogging.IMobileLog mobileLogger = null)
        {
            // A blank host name falls back to this machine's name.
            configuration.ServerHostName = !string.IsNullOrWhiteSpace(configuration.ServerHostName) ? configuration.ServerHostName : System.Environment.MachineName;


            // Override Relay connection info, if applicable
            if (relaySettingsOverride != null)
            {
                // An override replaces all four relay fields, including setting AzureRelayEnabled
                // from the override.
                configuration.AzureRelayEnabled = relaySettingsOverride.ServiceBusHostEnabled;
                configuration.RelayAuthIssuerName = relaySettingsOverride.RelayAuthIssuerName;
                configuration.RelayAuthIssuerSecret = relaySettingsOverride.RelayAuthIssuerSecret;
                configuration.RelayHostUrl = relaySettingsOverride.RelayHostUrl;
            }

            // If there is a single ClientId and no Gateway ClientId
            if (configuration.ClientIds.Count == 1 && string.IsNullOrWhiteSpace(configuration.GatewayId))
            {
                // Generate a random test ClientId
                if (string.IsNullOrWhiteSpace(configuration.SingleClientId.ClientId) || configuration.SingleClientId.ClientId.StartsWith("test", StringComparison.InvariantCultureIgnoreCase))
                {
                    // This is intended to defend against the possibility that our generated ClientId will also be the
                    //         same as an existing ClientId on the server
                    // People seldom use addresses above the 222xxx range, so we can feel confident that we aren't
                    //         stepping on any real customer's toes and turning on Staging or something
                    var random = new System.Random().Next(222000, 222999);
                    configuration.GatewayId = GetTestClientId(random.ToString());
                    var message = $"Generating random client ID for Mobile WebAPI REST Server: {configuration.GatewayId}";
                    // The mobile logger is preferred. The log4net logger is used only without it,
                    // and with neither the message is dropped.
                    if (mobileLogger != null)
                    {
                        mobileLogger.Message(message);
                    }
                    else if (logger != null)
                    {
                        cyviRix.Framework.Util.Logging.LogMessage(logger, message);
                    }
                }
            }

            // Override the single ClientId with the Gateway ClientId, if applicable
            if (configuration.ClientIds.Count == 1 && !string.IsNullOrWhiteSpace(configuration.GatewayId) && !configuration.GatewayId.Equals(configuration.SingleClientId.ClientId, StringComparison.InvariantCultureIgnoreCase))
            {
                var clientId = configuration.SingleClientId;
                var oldId = clientId.ClientId;
                clientId.ClientId = configuration.GatewayId;
                // The entry has to be removed under its old lowercased key and added back under the
                // new lowercased key, because the dictionary is keyed by lowercased client ID.
                configuration.ClientIds.Remove(oldId.ToLowerInvariant());
                configuration.ClientIds.Add(clientId.ClientId.ToLowerInvariant(), clientId);
                var message = $"Using override for client ID for Mobile WebAPI REST Server: {configuration.GatewayId}";
                if (mobileLogger != null)
                {
                    mobileLogger.Message(message);
                }
                else if (logger != null)
                {
                    cyviRix.Framework.Util.Logging.LogMessage(logger, message);
                }
            }
        }
    }
}
