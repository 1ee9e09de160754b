using System;
using System.Net.Http;
using System.Text;
using System.Xml;
using AppService.Core.Models.RXDisposition;
using cyviRix.Framework.Util;
using cyviRix.Prm.BusinessObject;
using Newtonsoft.Json;
using RestClients.ActX.JsonObjects;

namespace cyviRix.FrameworkBO.WebServices
{
    /// <summary>
    /// Tells the ConnectiveRx real-time prescription savings service (RTPS) what became of one of
    /// its transactions.
    /// </summary>
    public static class RxDispositionService
    {
        /// <summary>
        /// Posts a Corepoint envelope (service "ConnectiveRxRTPS", resource "rtps/disposition",
        /// body {"transactionID", "disposition"}) to the partner's test or production Corepoint
        /// URL (attributes corepointTestBaseUrl and corepointProdBaseUrl of its
        /// AdditionalOutboundXML root, by its test mode). A failure is logged and gives false;
        /// it never throws, so the prescription work that reports it goes on.
        /// </summary>
        public static bool SendRxDisposition(ListIntegrationPartner lip, string transactionId, RxDispositionStatus status)
        {
            try
            {
                if (lip == null || string.IsNullOrEmpty(lip.AdditionalOutboundXML) || string.IsNullOrEmpty(transactionId))
                {
                    return false;
                }
                XmlDocument options = new XmlDocument();
                options.LoadXml(lip.AdditionalOutboundXML);
                string url = options.DocumentElement?.GetAttribute(lip.TestMode ? "corepointTestBaseUrl" : "corepointProdBaseUrl");
                if (string.IsNullOrEmpty(url))
                {
                    Logging.LogError(null, "The RTPS partner has no Corepoint URL; disposition of " + transactionId + " not sent.");
                    return false;
                }
                CorepointResource envelope = new CorepointResource
                {
                    Body = JsonConvert.SerializeObject(new { transactionID = transactionId, disposition = status.ToString() }),
                    Resource = "rtps/disposition",
                    Method = "POST",
                    Async = "false",
                    Service = "ConnectiveRxRTPS",
                    Environment = lip.TestMode ? "TEST" : "PROD"
                };
                using (HttpClient client = new HttpClient())
                using (StringContent content = new StringContent(JsonConvert.SerializeObject(envelope), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = client.PostAsync(url, content).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Logging.LogError(null, "RTPS refused the disposition of " + transactionId + ": " + (int)response.StatusCode);
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is XmlException || exception is InvalidOperationException)
            {
                Logging.LogError(null, "The disposition of " + transactionId + " could not be sent.", exception);
                return false;
            }
        }
    }
}
