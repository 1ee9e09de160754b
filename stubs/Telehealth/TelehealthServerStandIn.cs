// Stand-in for the Dralerex telehealth server: registers practices, sends their patients' texts, keeps their encounters and logs activity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Stubs.Http;

namespace Stubs.Telehealth
{
    /// <summary>
    /// The telehealth server's REST API under {base}/api/v1/{product}/{client id}/:
    /// POST Client/add registers the practice and answers its new API key (text);
    /// POST SMS/send sends a text (Twilio number form +1 and ten digits);
    /// POST Encounter/add keeps an appointment as an encounter and answers the path of its video
    /// room; GET Activity/activities/{anchor} answers the activity logged after the anchor.
    /// Every call but Client/add needs the practice's API key in the ApiKey header (401 without).
    /// </summary>
    public sealed class TelehealthServerStandIn : HttpStandIn
    {
        private readonly Dictionary<string, Client> clients = new Dictionary<string, Client>(StringComparer.OrdinalIgnoreCase);
        private long anchor;

        private TelehealthServerStandIn(string baseUrl)
            : base(baseUrl)
        {
        }

        /// <summary>The process's telehealth server at baseUrl (started on first use).</summary>
        public static TelehealthServerStandIn At(string baseUrl)
        {
            return Shared(baseUrl, url => new TelehealthServerStandIn(url));
        }

        /// <summary>The texts sent for a client id: (to, body), in order.</summary>
        public IList<KeyValuePair<string, string>> SentTexts(string clientId)
        {
            lock (this)
            {
                return Find(clientId)?.Texts.ToList() ?? new List<KeyValuePair<string, string>>();
            }
        }

        /// <summary>The encounters a client id sent, by encounter reference id (the JSON it sent as XML).</summary>
        public IDictionary<string, XElement> Encounters(string clientId)
        {
            lock (this)
            {
                return Find(clientId) == null ? new Dictionary<string, XElement>() : new Dictionary<string, XElement>(Find(clientId).Encounters);
            }
        }

        protected override Reply Handle(HttpListenerRequest request, string[] path, string body)
        {
            if (path.Length < 6 || !string.Equals(path[0], "api", StringComparison.OrdinalIgnoreCase) || path[1] != "v1")
            {
                return Reply.Text(404, "Unknown address.");
            }
            string key = path[2] + "/" + path[3];
            string action = path[4] + "/" + path[5];

            if (action.Equals("Client/add", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
            {
                XElement practice = ParseJson(body);
                if ((string)practice.Element("SalesforceClientId") != path[3] || (string)practice.Element("ProductReferenceId") != path[2]
                    || string.IsNullOrWhiteSpace((string)practice.Element("CustomerName")))
                {
                    return Reply.Text(400, "The client does not match the address or has no name.");
                }
                var client = new Client { ApiKey = Guid.NewGuid().ToString("N") };
                clients[key] = client;
                return Reply.Text(200, client.ApiKey);
            }

            Client registered = clients.TryGetValue(key, out Client found) ? found : null;
            if (registered == null || request.Headers["ApiKey"] != registered.ApiKey)
            {
                return Reply.Text(401, "Unauthorized");
            }

            if (action.Equals("SMS/send", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
            {
                XElement message = ParseJson(body);
                string to = (string)message.Element("ToPhoneNumber");
                if (to == null || !Regex.IsMatch(to, @"^\+1[2-9]\d{9}$") || string.IsNullOrEmpty((string)message.Element("Body")))
                {
                    return Reply.Text(400, "The number " + to + " is not a US number in +1 form, or the text is empty.");
                }
                registered.Texts.Add(new KeyValuePair<string, string>(to, (string)message.Element("Body")));
                return Reply.Text(200, string.Empty);
            }

            if (action.Equals("Encounter/add", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "POST")
            {
                XElement encounter = ParseJson(body);
                string reference = (string)encounter.Element("EncounterReferenceId");
                XElement participant = encounter.Element("Participant");
                if (string.IsNullOrEmpty(reference) || participant == null || string.IsNullOrEmpty((string)participant.Element("LastName")))
                {
                    return Reply.Text(400, "The encounter has no reference id or participant.");
                }
                bool known = registered.Encounters.ContainsKey(reference);
                registered.Encounters[reference] = encounter;
                registered.Activities.Add(new Activity(++anchor, reference, known ? "EncounterUpdated" : "EncounterAdded"));
                return Reply.Text(200, "/room/" + reference);
            }

            if (action.Equals("Activity/activities", StringComparison.OrdinalIgnoreCase) && request.HttpMethod == "GET" && path.Length == 7)
            {
                long after = long.Parse(path[6], CultureInfo.InvariantCulture);
                List<Activity> activities = registered.Activities.Where(a => a.Anchor > after).ToList();
                string items = string.Join(",", activities.Select(a => "{\"Anchor\":" + a.Anchor
                    + ",\"EncounterReferenceId\":" + Quote(a.EncounterReferenceId)
                    + ",\"ActivityType\":" + Quote(a.Type)
                    + ",\"ActivityDate\":" + Quote(a.Date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)) + "}"));
                long last = activities.Count == 0 ? after : activities.Max(a => a.Anchor);
                return Reply.Json("{\"Anchor\":" + last + ",\"Activities\":[" + items + "]}");
            }

            return Reply.Text(404, "Unknown call " + action + ".");
        }

        private Client Find(string clientId)
        {
            return clients.Where(c => c.Key.EndsWith("/" + clientId, StringComparison.OrdinalIgnoreCase)).Select(c => c.Value).FirstOrDefault();
        }

        private sealed class Client
        {
            public string ApiKey;
            public readonly List<KeyValuePair<string, string>> Texts = new List<KeyValuePair<string, string>>();
            public readonly Dictionary<string, XElement> Encounters = new Dictionary<string, XElement>();
            public readonly List<Activity> Activities = new List<Activity>();
        }

        private sealed class Activity
        {
            public Activity(long anchor, string encounterReferenceId, string type)
            {
                Anchor = anchor;
                EncounterReferenceId = encounterReferenceId;
                Type = type;
                Date = DateTime.Now;
            }

            public long Anchor { get; }

            public string EncounterReferenceId { get; }

            public string Type { get; }

            public DateTime Date { get; }
        }
    }
}
