// Stand-in for remote web services: the HTTP listener on 127.0.0.1 under the service stand-ins, and the JSON they read and write.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Stubs.Http
{
    /// <summary>
    /// A web service listening on a base address (one instance per address and process, see
    /// <see cref="Shared{T}"/>). Each request goes to <see cref="Handle"/>; an exception it throws
    /// answers 500 with the message.
    /// </summary>
    public abstract class HttpStandIn : IDisposable
    {
        private static readonly Dictionary<string, HttpStandIn> Instances = new Dictionary<string, HttpStandIn>(StringComparer.OrdinalIgnoreCase);
        private readonly HttpListener listener = new HttpListener();

        protected HttpStandIn(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = GetType().Name }.Start();
        }

        /// <summary>The address the service listens on, without a trailing '/'.</summary>
        public string BaseUrl { get; }

        /// <summary>A free TCP port on 127.0.0.1.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            lock (Instances)
            {
                Instances.Remove(BaseUrl);
            }
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        /// <summary>The process's stand-in at baseUrl, started by create when there is none yet.</summary>
        protected static T Shared<T>(string baseUrl, Func<string, T> create) where T : HttpStandIn
        {
            lock (Instances)
            {
                string key = baseUrl.TrimEnd('/');
                if (!Instances.TryGetValue(key, out HttpStandIn instance))
                {
                    instance = create(key);
                    Instances.Add(key, instance);
                }
                return (T)instance;
            }
        }

        /// <summary>Answers one request: the path below the base address ('/'-separated, empty segments dropped).</summary>
        protected abstract Reply Handle(HttpListenerRequest request, string[] path, string body);

        /// <summary>Reads a JSON document into XML (JsonReaderWriterFactory's form: elements named after the members).</summary>
        public static XElement ParseJson(string json)
        {
            using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
            {
                return XElement.Load(reader);
            }
        }

        /// <summary>A JSON string literal.</summary>
        public static string Quote(string text)
        {
            if (text == null)
            {
                return "null";
            }
            var quoted = new StringBuilder("\"");
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': quoted.Append("\\\""); break;
                    case '\\': quoted.Append("\\\\"); break;
                    case '\n': quoted.Append("\\n"); break;
                    case '\r': quoted.Append("\\r"); break;
                    case '\t': quoted.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            quoted.AppendFormat("\\u{0:x4}", (int)c);
                        }
                        else
                        {
                            quoted.Append(c);
                        }
                        break;
                }
            }
            return quoted.Append('"').ToString();
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding ?? Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                string[] path = context.Request.Url.AbsolutePath.Substring(new Uri(BaseUrl + "/").AbsolutePath.Length - 1)
                    .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(Uri.UnescapeDataString)
                    .ToArray();
                lock (this)
                {
                    reply = Handle(context.Request, path, body);
                }
            }
            catch (Exception exception)
            {
                reply = Reply.Text(500, exception.Message);
            }

            byte[] bytes = Encoding.UTF8.GetBytes(reply.Body ?? string.Empty);
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            context.Response.ContentLength64 = bytes.Length;
            using (Stream output = context.Response.OutputStream)
            {
                output.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>An HTTP answer: status, content type and body.</summary>
        protected sealed class Reply
        {
            private Reply(int status, string contentType, string body)
            {
                Status = status;
                ContentType = contentType;
                Body = body;
            }

            public int Status { get; }

            public string ContentType { get; }

            public string Body { get; }

            public static Reply Text(int status, string body)
            {
                return new Reply(status, "text/plain; charset=utf-8", body);
            }

            public static Reply Json(string json)
            {
                return new Reply(200, "application/json; charset=utf-8", json);
            }

            public static Reply Xml(string xml)
            {
                return new Reply(200, "application/xml; charset=utf-8", xml);
            }
        }
    }
}
