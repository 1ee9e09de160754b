// Stand-in for EKOS behind the Corepoint engine: validates and keeps the patients, providers, claims, claim notes and guarantors published to it.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Corepoint
{
    /// <summary>
    /// Resources: ekosapi/{Patients|Providers|Guarantors}/{partner}/{client}[/{id}],
    /// ekosapi/Claims/{partner}/{client}/{patient}/{provider}, ekosapi/Claims/{partner}/{client}/{id}
    /// (delete), ekosapi/ClaimNotes/{partner}/{client}/{claim} and ekosapi/Claim/Settle/{partner}/{client}.
    /// A POST (or NONE) needs a JSON object body with a MessageID and is answered 201; a DELETE
    /// needs the id segment and is answered 200. An unknown resource is 404, a bad body or
    /// environment 400; <see cref="FailNext"/> makes the next request fail as asked.
    /// </summary>
    public sealed class EkosService
    {
        private static readonly Regex ResourcePath = new Regex(
            @"^ekosapi/(?<type>Patients|Providers|Guarantors|Claims|ClaimNotes|Claim/Settle)/(?<partner>[^/]+)/(?<client>[^/]+)(?<rest>(/[^/]+)*)$",
            RegexOptions.CultureInvariant);

        private readonly List<EkosRecord> records = new List<EkosRecord>();
        private Answer failure;

        /// <summary>The requests accepted, in order.</summary>
        public IReadOnlyList<EkosRecord> Records
        {
            get
            {
                lock (records)
                {
                    return records.ToArray();
                }
            }
        }

        /// <summary>The next request is answered with this status and text instead.</summary>
        public void FailNext(int status, string text)
        {
            lock (records)
            {
                failure = new Answer(status, text);
            }
        }

        internal Answer Handle(CorepointEnvelope envelope)
        {
            lock (records)
            {
                if (failure != null)
                {
                    Answer answer = failure;
                    failure = null;
                    return answer;
                }
            }
            if (envelope.Environment != "TEST" && envelope.Environment != "PROD")
            {
                return new Answer(400, "Unknown environment: " + envelope.Environment);
            }
            Match match = ResourcePath.Match(envelope.Resource ?? string.Empty);
            if (!match.Success)
            {
                return new Answer(404, "Resource not found: " + envelope.Resource);
            }
            string type = match.Groups["type"].Value;
            string[] rest = match.Groups["rest"].Value.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            JObject body = null;
            switch (envelope.Method)
            {
                case "POST":
                case "NONE":
                    int segments = type == "Claims" ? 2 : type == "ClaimNotes" ? 1 : 0;
                    if (rest.Length != segments)
                    {
                        return new Answer(400, "Wrong number of path segments for " + type + ": " + envelope.Resource);
                    }
                    try
                    {
                        body = JToken.Parse(envelope.Body ?? string.Empty) as JObject;
                    }
                    catch (JsonException)
                    {
                        body = null;
                    }
                    if (body == null)
                    {
                        return new Answer(400, "The body is not a JSON object.");
                    }
                    if (string.IsNullOrEmpty((string)body["MessageID"]))
                    {
                        return new Answer(400, "MessageID is missing.");
                    }
                    Add(envelope, type, rest, body);
                    return Answer.Json(201, new JObject { ["status"] = "created", ["MessageID"] = body["MessageID"] });
                case "DELETE":
                    if (rest.Length != 1 || type == "ClaimNotes" || type == "Claim/Settle")
                    {
                        return new Answer(400, "A delete needs the id of a patient, provider, guarantor or claim: " + envelope.Resource);
                    }
                    Add(envelope, type, rest, null);
                    return new Answer(200, "deleted");
                default:
                    return new Answer(405, "Method not allowed: " + envelope.Method);
            }
        }

        private void Add(CorepointEnvelope envelope, string type, string[] rest, JObject body)
        {
            lock (records)
            {
                records.Add(new EkosRecord(envelope.Resource, type, rest, envelope.Method, envelope.Environment, body));
            }
        }
    }

    /// <summary>One request EKOS accepted.</summary>
    public sealed class EkosRecord
    {
        public EkosRecord(string resource, string type, string[] segments, string method, string environment, JObject body)
        {
            Resource = resource;
            Type = type;
            Segments = segments;
            Method = method;
            Environment = environment;
            Body = body;
        }

        /// <summary>The whole resource path, e.g. "ekosapi/Patients/P1/C1".</summary>
        public string Resource { get; }

        /// <summary>Patients, Providers, Guarantors, Claims, ClaimNotes or Claim/Settle.</summary>
        public string Type { get; }

        /// <summary>The path segments after partner and client.</summary>
        public string[] Segments { get; }

        public string Method { get; }

        public string Environment { get; }

        /// <summary>The JSON object sent; null for a delete.</summary>
        public JObject Body { get; }
    }
}
