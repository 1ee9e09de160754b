/*
 * Sends requests to the coupon service inside a Corepoint envelope, and fetches coupon PDFs
 * directly over HTTP. The three request methods all go through Post. Post wraps the RequestDTO as
 * JSON in the envelope, posts it to baseUrl and returns the answer's text, or null on failure.
 * baseUrl and environment are shared state: SetUrlAndEnvironment sets them; otherwise the first
 * Post that finds baseUrl empty fills them through ReadEndpoint. HTTP failures are logged and
 * become null or false instead of being thrown.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Xml;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using cyviRix.FrameworkBO.WebServices.RestClients.Interfaces;
using cyviRix.Prm.BusinessObject;
using FrameworkBO.WebServices.RestClients.RXCouponSvc.DTO;
using Neo.Core;
using Newtonsoft.Json;
using RestClients.ActX.JsonObjects;

namespace FrameworkBO.WebServices.RestClients.RXCouponSvc
{
    /// <summary>
    /// The coupon service's REST client. Every request is a Corepoint envelope posted to the base
    /// URL: service "RXCoupon", the environment set, and the request as JSON body on the
    /// resources "rxcoupon/offer", "rxcoupon/optimizerx/transaction" and
    /// "rxcoupon/ldm/transaction".
    /// </summary>
    public class RXCouponServiceRepository : IRXCouponServiceRepository
    {
        private const string Service = "RXCoupon";
        private readonly IDBContext dbContext;
        private string baseUrl;
        private string environment;

        /// <summary>
        /// dbContext stays null here, so ReadEndpoint does nothing, and every Post logs "no
        /// endpoint" until SetUrlAndEnvironment supplies a base URL.
        /// </summary>
        public RXCouponServiceRepository()
        {
        }

        /// <summary>
        /// Until SetUrlAndEnvironment is called, the endpoint is read from the active coupon
        /// integration partner of this database, as RxCouponService reads it.
        /// </summary>
        public RXCouponServiceRepository(IDBContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public void SetUrlAndEnvironment(string baseUrl, string environment)
        {
            this.baseUrl = baseUrl;
            this.environment = environment;
        }

        public OfferDTO CorepointRequest(RequestDTO request)
        {
            string answer = Post("rxcoupon/offer", request);
            // null means the post failed. An answer that deserializes to null, such as the JSON
            // text "null", becomes an empty OfferDTO with neither offer, so callers can tell a
            // failure from an answer with no offer.
            return answer == null ? null : JsonConvert.DeserializeObject<OfferDTO>(answer) ?? new OfferDTO();
        }

        /// <summary>
        /// Goes straight to the given URL with no envelope, so it needs no baseUrl or environment.
        /// </summary>
        public byte[] GetPDFByteArray(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = client.GetAsync(url).GetAwaiter().GetResult())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Logging.LogError(null, "The coupon document " + url + " could not be read: " + (int)response.StatusCode);
                        return null;
                    }
                    return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                }
            }
            catch (HttpRequestException exception)
            {
                Logging.LogError(null, "The coupon document " + url + " could not be read.", exception);
                return null;
            }
        }

        /// <summary>
        /// True whenever the service answered with a success status; an empty body still counts,
        /// because Post returns "" rather than null.
        /// </summary>
        public bool OptimizeRxTransactionRequest(RequestDTO request)
        {
            return Post("rxcoupon/optimizerx/transaction", request) != null;
        }

        public bool LDMTransactionRequest(RequestDTO request)
        {
            return Post("rxcoupon/ldm/transaction", request) != null;
        }

        /// <summary>
        /// The answer's body, or null when there is no endpoint, it cannot be reached or it
        /// answers with an error status.
        /// </summary>
        private string Post(string resource, RequestDTO request)
        {
            // The endpoint is read lazily and only while baseUrl is empty. Once it is found, it is
            // kept for this instance. If nothing is found, the lookup is tried again on every
            // post.
            if (string.IsNullOrEmpty(baseUrl))
            {
                ReadEndpoint();
            }
            if (string.IsNullOrEmpty(baseUrl))
            {
                Logging.LogError(null, "The coupon service has no endpoint.");
                return null;
            }
            // The request is serialized into Body as a string, and the envelope is serialized
            // again around it, so the request's JSON travels escaped inside the outer JSON.
            CorepointResource envelope = new CorepointResource
            {
                Body = JsonConvert.SerializeObject(request),
                Resource = resource,
                Method = "POST",
                Async = "false",
                Service = Service,
                Environment = environment
            };
            try
            {
                using (HttpClient client = new HttpClient())
                using (StringContent content = new StringContent(JsonConvert.SerializeObject(envelope), Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = client.PostAsync(baseUrl, content).GetAwaiter().GetResult())
                {
                    // The body is read before the status check so that a refusal's log line can
                    // include the service's own text.
                    string answer = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        Logging.LogError(null, "The coupon service refused " + resource + ": " + (int)response.StatusCode + " " + answer);
                        return null;
                    }
                    return answer;
                }
            }
            catch (HttpRequestException exception)
            {
                Logging.LogError(null, "The coupon service could not be reached for " + resource + ".", exception);
                return null;
            }
        }

        /// <summary>
        /// The test or production Corepoint URL (attributes corepointTestBaseUrl and
        /// corepointProdBaseUrl of the partner's AdditionalOutboundXML root) by the partner's test
        /// mode.
        /// </summary>
        private void ReadEndpoint()
        {
            if (dbContext == null)
            {
                return;
            }
            using (ObjectContext objectContext = dbContext.GetObjectContext("RXCouponServiceRepository"))
            {
                // Only a partner with the coupon uid whose Inactive is not "1" is used.
                ListIntegrationPartner partner = new ListIntegrationPartnerFactory(objectContext).FindUnique(
                    "IntegrationPartnerUid={0} AND Inactive != {1}", new object[] { SystemGuid.ListIntegrationPartnerRxCouponUid, "1" });
                if (partner == null || string.IsNullOrEmpty(partner.AdditionalOutboundXML))
                {
                    return;
                }
                XmlDocument document = new XmlDocument();
                document.LoadXml(partner.AdditionalOutboundXML);
                // With TestMode set, this reads corepointTestBaseUrl and gives environment "TEST";
                // otherwise it reads corepointProdBaseUrl and gives "PROD". A root without that
                // attribute gives an empty string, so Post then logs that there is no endpoint.
                baseUrl = document.DocumentElement?.GetAttribute(partner.TestMode ? "corepointTestBaseUrl" : "corepointProdBaseUrl");
                environment = partner.TestMode ? "TEST" : "PROD";
            }
        }
    }
}
