// Stand-in for the product's registration server: an HTTP endpoint on 127.0.0.1 that refuses every registration.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Registration
{
    /// <summary>
    /// Listens on http://127.0.0.1:&lt;free port&gt;/Registration/ or at a given address and answers
    /// every request with 403 Forbidden and the reason as text: it registers no database and issues
    /// no licence.
    /// </summary>
    public sealed class RegistrationServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;
        private int refused;

        private RegistrationServer(string url)
        {
            Url = url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "RegistrationServer" };
            thread.Start();
        }

        /// <summary>The address to post registrations to.</summary>
        public string Url { get; }

        /// <summary>How many registrations it has refused.</summary>
        public int Refused => Volatile.Read(ref refused);

        /// <summary>Starts a server on a free port of 127.0.0.1.</summary>
        public static RegistrationServer Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return new RegistrationServer("http://127.0.0.1:" + port + "/Registration/");
        }

        /// <summary>Starts a server on url (an http address on this machine; a trailing '/' is added when missing).</summary>
        public static RegistrationServer Start(string url)
        {
            return new RegistrationServer(url);
        }

        public void Dispose()
        {
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                try
                {
                    using (var reader = new StreamReader(context.Request.InputStream))
                    {
                        reader.ReadToEnd();
                    }
                    Interlocked.Increment(ref refused);
                    byte[] body = Encoding.UTF8.GetBytes("Registration refused: this registration server registers no database.");
                    context.Response.StatusCode = 403;
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is IOException)
                {
                    context.Response.Abort();
                }
            }
        }
    }
}
