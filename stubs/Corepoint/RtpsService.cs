// Stand-in for ConnectiveRx real-time prescription savings (RTPS) behind the Corepoint engine: records the dispositions reported to it.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Corepoint
{
    /// <summary>
    /// Resource "rtps/disposition" takes {"transactionID", "disposition"} (both required) and
    /// answers 200; anything else is refused.
    /// </summary>
    public sealed class RtpsService
    {
        private readonly List<RtpsDisposition> dispositions = new List<RtpsDisposition>();

        public IReadOnlyList<RtpsDisposition> Dispositions
        {
            get
            {
                lock (dispositions)
                {
                    return dispositions.ToArray();
                }
            }
        }

        internal Answer Handle(CorepointEnvelope envelope)
        {
            if (envelope.Resource != "rtps/disposition")
            {
                return new Answer(404, "Resource not found: " + envelope.Resource);
            }
            JObject body;
            try
            {
                body = JToken.Parse(envelope.Body ?? string.Empty) as JObject;
            }
            catch (JsonException)
            {
                body = null;
            }
            string transactionId = (string)body?["transactionID"];
            string disposition = (string)body?["disposition"];
            if (string.IsNullOrEmpty(transactionId) || string.IsNullOrEmpty(disposition))
            {
                return new Answer(400, "transactionID and disposition are required.");
            }
            lock (dispositions)
            {
                dispositions.Add(new RtpsDisposition(transactionId, disposition, envelope.Environment));
            }
            return Answer.Json(200, new JObject { ["status"] = "recorded" });
        }
    }

    /// <summary>A disposition reported for an RTPS transaction.</summary>
    public sealed class RtpsDisposition
    {
        public RtpsDisposition(string transactionId, string disposition, string environment)
        {
            TransactionId = transactionId;
            Disposition = disposition;
            Environment = environment;
        }

        public string TransactionId { get; }

        public string Disposition { get; }

        public string Environment { get; }
    }
}
