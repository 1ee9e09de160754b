// Stand-in for the Mobile API gateway: the app-server configuration of practice client ids and the IMO problem-term search it serves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Stubs.Http;

namespace Stubs.MobileGateway
{
    /// <summary>
    /// The gateway's REST API: GET api/appserviceconfig/{client id} (ApiKey header) answers the
    /// client's {"AzureRelayAppServerUrl": ..} or 404; GET api/v1/imo-problem/terms?searchquery=..
    /// [&amp;filterexpression=..] and GET api/v1/imo-problem/terms/{lexical code} (ApiKey and
    /// Auth-Token headers) search the IMO problem terms it holds. A search term matches when each
    /// word of the query is in its description or is its ICD-10 or ICD-9 code; the filter expression
    /// is (FIELD = 'value') with FIELD ICD10CM_CODE or KNDG_CODE (the ICD-9 code), combined in
    /// parentheses with &amp; (and) or | (or). A malformed filter answers 400.
    /// </summary>
    public sealed class MobileGatewayStandIn : HttpStandIn
    {
        private readonly Dictionary<string, string> appServers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Term> terms = new List<Term>();

        private MobileGatewayStandIn(string baseUrl, string apiKey)
            : base(baseUrl)
        {
            ApiKey = apiKey;
        }

        /// <summary>The key callers must send in the ApiKey header.</summary>
        public string ApiKey { get; }

        /// <summary>A new gateway on a free port of 127.0.0.1 that accepts apiKey.</summary>
        public static MobileGatewayStandIn Start(string apiKey)
        {
            return new MobileGatewayStandIn("http://127.0.0.1:" + FreePort(), apiKey);
        }

        /// <summary>The process's gateway at baseUrl, accepting apiKey (started on first use).</summary>
        public static MobileGatewayStandIn At(string baseUrl, string apiKey)
        {
            return Shared(baseUrl, url => new MobileGatewayStandIn(url, apiKey));
        }

        /// <summary>Registers a practice client id and the relay address of its app server.</summary>
        public void AddAppServer(string clientId, string relayUrl)
        {
            lock (this)
            {
                appServers[clientId] = relayUrl;
            }
        }

        public void AddTerm(long lexicalCode, string description, string icd10Code, string icd9Code, decimal? raf, string hccModelCategory)
        {
            lock (this)
            {
                terms.Add(new Term { LexCode = lexicalCode, Description = description, Icd10 = icd10Code, Icd9 = icd9Code, Raf = raf, Hcc = hccModelCategory });
            }
        }

        protected override Reply Handle(HttpListenerRequest request, string[] path, string body)
        {
            if (request.Headers["ApiKey"] != ApiKey)
            {
                return Reply.Text(401, "Unauthorized");
            }
            if (path.Length == 3 && path[0] == "api" && path[1] == "appserviceconfig")
            {
                return appServers.TryGetValue(path[2], out string relayUrl)
                    ? Reply.Json("{\"AzureRelayAppServerUrl\":" + Quote(relayUrl) + "}")
                    : Reply.Text(404, "Unknown client " + path[2] + ".");
            }
            if (path.Length < 4 || path[0] != "api" || path[1] != "v1" || path[2] != "imo-problem" || path[3] != "terms")
            {
                return Reply.Text(404, "Unknown address.");
            }
            if (string.IsNullOrEmpty(request.Headers["Auth-Token"]))
            {
                return Reply.Text(401, "Unauthorized");
            }
            if (path.Length == 5)
            {
                Term term = terms.FirstOrDefault(t => t.LexCode.ToString(CultureInfo.InvariantCulture) == path[4]);
                return term == null ? Reply.Text(404, "Unknown term " + path[4] + ".") : Reply.Json(TermJson(term));
            }

            string query = request.QueryString["searchquery"] ?? string.Empty;
            string filter = request.QueryString["filterexpression"];
            Func<Term, bool> condition = t => true;
            if (filter != null)
            {
                int position = 0;
                condition = ParseFilter(filter, ref position);
                if (condition == null || position != filter.Length)
                {
                    return Reply.Text(400, "The filter expression " + filter + " is not valid.");
                }
            }
            string[] words = query.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<Term> found = terms.Where(t => words.All(w => t.Description.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0
                    || string.Equals(w, t.Icd10, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(w, t.Icd9, StringComparison.OrdinalIgnoreCase)))
                .Where(condition);
            return Reply.Json("{\"Results\":[" + string.Join(",", found.Select(TermJson)) + "]}");
        }

        /// <summary>(FIELD = 'value') or (expr &amp; expr) / (expr | expr); null when malformed.</summary>
        private static Func<Term, bool> ParseFilter(string text, ref int position)
        {
            if (position >= text.Length || text[position] != '(')
            {
                return null;
            }
            position++;
            Func<Term, bool> result;
            if (position < text.Length && text[position] == '(')
            {
                Func<Term, bool> left = ParseFilter(text, ref position);
                if (left == null || position >= text.Length || (text[position] != '&' && text[position] != '|'))
                {
                    return null;
                }
                bool and = text[position++] == '&';
                Func<Term, bool> right = ParseFilter(text, ref position);
                if (right == null)
                {
                    return null;
                }
                result = and ? (Func<Term, bool>)(t => left(t) && right(t)) : t => left(t) || right(t);
            }
            else
            {
                int close = text.IndexOf(')', position);
                if (close < 0)
                {
                    return null;
                }
                string[] parts = text.Substring(position, close - position).Split('=');
                string value = parts.Length == 2 ? parts[1].Trim() : string.Empty;
                if (parts.Length != 2 || value.Length < 2 || value[0] != '\'' || value[value.Length - 1] != '\'')
                {
                    return null;
                }
                value = value.Substring(1, value.Length - 2);
                switch (parts[0].Trim())
                {
                    case "ICD10CM_CODE":
                        result = t => string.Equals(t.Icd10, value, StringComparison.OrdinalIgnoreCase);
                        break;
                    case "KNDG_CODE":
                        result = t => string.Equals(t.Icd9, value, StringComparison.OrdinalIgnoreCase);
                        break;
                    default:
                        return null;
                }
                position = close;
            }
            if (position >= text.Length || text[position] != ')')
            {
                return null;
            }
            position++;
            return result;
        }

        private static string TermJson(Term term)
        {
            return "{\"PrimaryDiagnosis\":{\"Description\":" + Quote(term.Description)
                + ",\"Icd10Code\":" + Quote(term.Icd10)
                + ",\"Icd9Code\":" + Quote(term.Icd9)
                + ",\"Icd10Rafs\":[" + (term.Raf.HasValue ? term.Raf.Value.ToString(CultureInfo.InvariantCulture) : string.Empty) + "]"
                + ",\"Icd10HccModelCat\":" + Quote(term.Hcc)
                + ",\"LexCode\":" + term.LexCode.ToString(CultureInfo.InvariantCulture)
                + "},\"SecondaryDiagnoses\":[]}";
        }

        private sealed class Term
        {
            public long LexCode;
            public string Description;
            public string Icd10;
            public string Icd9;
            public decimal? Raf;
            public string Hcc;
        }
    }
}
