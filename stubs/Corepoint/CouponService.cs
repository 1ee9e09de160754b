// Stand-in for the Rx coupon service (OptimizeRx and LDM offers) behind the Corepoint engine: finds offers for the exported prescription, serves their documents and records confirmations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Corepoint
{
    /// <summary>
    /// Resources (the envelope's Body is {"DataExport": Base64 of UTF-8 JSON}):
    /// "rxcoupon/offer" answers the offers registered for any NDC or RXNORMCode value found in the
    /// exported JSON ({"optimizeRX": ..., "ldm": ...}, null members when there is none);
    /// "rxcoupon/optimizerx/transaction" ({mode, transactionID}) and "rxcoupon/ldm/transaction"
    /// ({mode, transactionID, programID}) record a confirmation of an offered transaction (404 for
    /// an unknown one). A DataExport that is not Base64 of valid JSON is refused with 400.
    /// </summary>
    public sealed class CouponService
    {
        private readonly string baseUrl;
        private readonly object sync = new object();
        private readonly Dictionary<string, JObject> optimizeRxOffers = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, JObject> ldmOffers = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, byte[]> documents = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private readonly List<JToken> requests = new List<JToken>();
        private readonly List<CouponConfirmation> confirmations = new List<CouponConfirmation>();

        internal CouponService(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }

        /// <summary>The exported prescriptions received (decoded JSON), in order.</summary>
        public IReadOnlyList<JToken> Requests
        {
            get
            {
                lock (sync)
                {
                    return requests.ToArray();
                }
            }
        }

        public IReadOnlyList<CouponConfirmation> Confirmations
        {
            get
            {
                lock (sync)
                {
                    return confirmations.ToArray();
                }
            }
        }

        /// <summary>
        /// An OptimizeRx coupon for the drug code (NDC or RxNorm): its PDF is served at
        /// {base}files/{transactionId}.pdf.
        /// </summary>
        public void AddOptimizeRxOffer(string drugCode, string transactionId, string bin, string group, string pcn, byte[] pdf)
        {
            lock (sync)
            {
                string file = transactionId + ".pdf";
                documents[file] = pdf;
                optimizeRxOffers[drugCode] = new JObject
                {
                    ["PDFURL"] = baseUrl + "files/" + file,
                    ["TransactionID"] = transactionId,
                    ["BinNumber"] = bin,
                    ["GroupNumber"] = group,
                    ["PCN"] = pcn
                };
            }
        }

        /// <summary>An LDM offer for the drug code with its programs, each image the Base64 of its PDF.</summary>
        public void AddLdmOffer(string drugCode, string transactionId, params LdmProgram[] programs)
        {
            lock (sync)
            {
                ldmOffers[drugCode] = new JObject
                {
                    ["TransactionID"] = transactionId,
                    ["Program"] = new JArray(programs.Select(p => new JObject
                    {
                        ["ProgramID"] = p.ProgramId,
                        ["Image"] = Convert.ToBase64String(p.Pdf),
                        ["Description"] = p.Description
                    }))
                };
            }
        }

        internal byte[] GetDocument(string fileName)
        {
            lock (sync)
            {
                return documents.TryGetValue(fileName, out byte[] document) ? document : null;
            }
        }

        internal Answer Handle(CorepointEnvelope envelope)
        {
            JToken data;
            try
            {
                string dataExport = (string)JObject.Parse(envelope.Body ?? string.Empty)["DataExport"];
                data = JToken.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(dataExport ?? string.Empty)));
            }
            catch (Exception exception) when (exception is JsonException || exception is FormatException || exception is ArgumentException || exception is InvalidCastException)
            {
                return new Answer(400, "DataExport is not Base64 of valid JSON: " + exception.Message);
            }

            lock (sync)
            {
                switch (envelope.Resource)
                {
                    case "rxcoupon/offer":
                        requests.Add(data);
                        IEnumerable<JProperty> properties = data is JContainer container
                            ? container.Descendants().OfType<JProperty>()
                            : Enumerable.Empty<JProperty>();
                        List<string> codes = properties
                            .Where(p => (p.Name == "NDC" || p.Name == "RXNORMCode") && p.Value is JValue)
                            .Select(p => (string)p.Value)
                            .Where(code => !string.IsNullOrEmpty(code))
                            .ToList();
                        JObject optimizeRx = codes.Where(optimizeRxOffers.ContainsKey).Select(code => optimizeRxOffers[code]).FirstOrDefault();
                        JObject ldm = codes.Where(ldmOffers.ContainsKey).Select(code => ldmOffers[code]).FirstOrDefault();
                        return Answer.Json(200, new JObject { ["optimizeRX"] = optimizeRx, ["ldm"] = ldm });
                    case "rxcoupon/optimizerx/transaction":
                        return Confirm(data, "OptimizeRx", optimizeRxOffers.Values.Any(o => (string)o["TransactionID"] == (string)data["transactionID"]));
                    case "rxcoupon/ldm/transaction":
                        return Confirm(data, "LDM", ldmOffers.Values.Any(o => (string)o["TransactionID"] == (string)data["transactionID"]
                            && o["Program"].Any(p => (string)p["ProgramID"] == (string)data["programID"])));
                    default:
                        return new Answer(404, "Resource not found: " + envelope.Resource);
                }
            }
        }

        private Answer Confirm(JToken data, string kind, bool known)
        {
            if (!known)
            {
                return new Answer(404, "Unknown " + kind + " transaction: " + (string)data["transactionID"]);
            }
            confirmations.Add(new CouponConfirmation(kind, (string)data["mode"], (string)data["transactionID"], (string)data["programID"]));
            return Answer.Json(200, new JObject { ["status"] = "confirmed" });
        }
    }

    /// <summary>A program of an LDM offer.</summary>
    public sealed class LdmProgram
    {
        public LdmProgram(string programId, string description, byte[] pdf)
        {
            ProgramId = programId;
            Description = description;
            Pdf = pdf;
        }

        public string ProgramId { get; }

        public string Description { get; }

        public byte[] Pdf { get; }
    }

    /// <summary>A confirmed coupon transaction.</summary>
    public sealed class CouponConfirmation
    {
        public CouponConfirmation(string kind, string mode, string transactionId, string programId)
        {
            Kind = kind;
            Mode = mode;
            TransactionId = transactionId;
            ProgramId = programId;
        }

        /// <summary>"OptimizeRx" or "LDM".</summary>
        public string Kind { get; }

        public string Mode { get; }

        public string TransactionId { get; }

        /// <summary>The LDM program; null for OptimizeRx.</summary>
        public string ProgramId { get; }
    }
}
