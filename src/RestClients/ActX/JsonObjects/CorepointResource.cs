using System.Collections.Generic;

namespace RestClients.ActX.JsonObjects
{
    /// <summary>
    /// The envelope posted to the Corepoint integration engine: the engine hands Body to the
    /// Resource of the named Service in the named Environment (TEST or PROD) with the given HTTP
    /// Method.
    /// </summary>
    public class CorepointResource
    {
        public string Body { get; set; }

        public string Resource { get; set; }

        public string Method { get; set; }

        public string Action { get; set; }

        public string Async { get; set; }

        public string Service { get; set; }

        public string Environment { get; set; }

        public Dictionary<string, string> Headers { get; set; }

        public Dictionary<string, string> QueryParams { get; set; }
    }
}
