// Stand-in for the Corepoint integration engine and the services behind it (EKOS, the Rx coupon service, ConnectiveRx RTPS): an HTTP listener on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Corepoint
{
    /// <summary>
    /// Listens on http://127.0.0.1:{port}/. A POST carries a Corepoint envelope (JSON with Body,
    /// Resource, Method, Service, Environment ...); the envelope's Service picks the service that
    /// answers it: "EKOS" (<see cref="Ekos"/>), "RXCoupon" (<see cref="Coupons"/>) or
    /// "ConnectiveRxRTPS" (<see cref="Rtps"/>); any other service gets 404 "Service Not
    /// Recognized". A GET of /files/{name} returns a coupon document the coupon service offered.
    /// </summary>
    public sealed class CorepointServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<CorepointEnvelope> received = new List<CorepointEnvelope>();
        private Task loop;

        public CorepointServer(int port)
        {
            BaseUrl = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            Coupons = new CouponService(BaseUrl);
        }

        /// <summary>The address to post to, ending in "/".</summary>
        public string BaseUrl { get; }

        public EkosService Ekos { get; } = new EkosService();

        public CouponService Coupons { get; }

        public RtpsService Rtps { get; } = new RtpsService();

        /// <summary>Every envelope received, in order.</summary>
        public IReadOnlyList<CorepointEnvelope> Received
        {
            get
            {
                lock (received)
                {
                    return received.ToArray();
                }
            }
        }

        public CorepointServer Start()
        {
            listener.Start();
            loop = Task.Run(Listen);
            return this;
        }

        public void Dispose()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
            loop?.Wait(TimeSpan.FromSeconds(5));
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception exception) when (exception is HttpListenerException || exception is ObjectDisposedException || exception is InvalidOperationException)
                {
                    return;
                }
                Answer answer;
                try
                {
                    answer = Handle(context.Request);
                }
                catch (Exception exception)
                {
                    answer = new Answer(500, exception.Message);
                }
                try
                {
                    context.Response.StatusCode = answer.Status;
                    context.Response.ContentType = answer.ContentType;
                    context.Response.ContentLength64 = answer.Content.Length;
                    context.Response.OutputStream.Write(answer.Content, 0, answer.Content.Length);
                    context.Response.Close();
                }
                catch (HttpListenerException)
                {
                    // The caller went away; nothing to answer.
                }
            }
        }

        private Answer Handle(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "GET" && path.StartsWith("/files/", StringComparison.Ordinal))
            {
                byte[] document = Coupons.GetDocument(Uri.UnescapeDataString(path.Substring("/files/".Length)));
                return document == null ? new Answer(404, "No such file") : new Answer(200, document, "application/pdf");
            }
            if (request.HttpMethod != "POST")
            {
                return new Answer(405, "Only POST");
            }

            string text;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            CorepointEnvelope envelope;
            try
            {
                JObject json = JObject.Parse(text);
                envelope = new CorepointEnvelope(
                    (string)json["Service"], (string)json["Resource"], (string)json["Method"],
                    (string)json["Environment"], (string)json["Body"], request.ContentType);
            }
            catch (Exception exception) when (exception is JsonException || exception is ArgumentException || exception is InvalidCastException)
            {
                return new Answer(400, "The request is not a Corepoint envelope: " + exception.Message);
            }
            lock (received)
            {
                received.Add(envelope);
            }
            switch (envelope.Service)
            {
                case "EKOS":
                    return Ekos.Handle(envelope);
                case "RXCoupon":
                    return Coupons.Handle(envelope);
                case "ConnectiveRxRTPS":
                    return Rtps.Handle(envelope);
                default:
                    return new Answer(404, "Service Not Recognized: " + envelope.Service);
            }
        }
    }

    /// <summary>One Corepoint envelope as received.</summary>
    public sealed class CorepointEnvelope
    {
        public CorepointEnvelope(string service, string resource, string method, string environment, string body, string contentType)
        {
            Service = service;
            Resource = resource;
            Method = method;
            Environment = environment;
            Body = body;
            ContentType = contentType;
        }

        public string Service { get; }

        public string Resource { get; }

        public string Method { get; }

        public string Environment { get; }

        public string Body { get; }

        /// <summary>The Content-Type header of the HTTP request.</summary>
        public string ContentType { get; }
    }

    /// <summary>A status and body to answer with.</summary>
    internal sealed class Answer
    {
        public Answer(int status, string text)
            : this(status, Encoding.UTF8.GetBytes(text ?? string.Empty), "text/plain; charset=utf-8")
        {
        }

        public Answer(int status, byte[] content, string contentType)
        {
            Status = status;
            Content = content;
            ContentType = contentType;
        }

        public int Status { get; }

        public byte[] Content { get; }

        public string ContentType { get; }

        public static Answer Json(int status, JToken json)
        {
            return new Answer(status, Encoding.UTF8.GetBytes(json.ToString(Formatting.None)), "application/json");
        }
    }
}
