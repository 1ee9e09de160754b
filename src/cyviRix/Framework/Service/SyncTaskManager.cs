using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace cyviRix.Framework.Service
{
    /// <summary>
    /// The sync task manager of an application server: it listens on the server's address and port
    /// (path /SyncTaskManager/) and runs the public static method that a
    /// <see cref="SyncTaskManagerClient"/> names by type and method name, handing it this server's
    /// database for each IDBContext parameter. The result goes back as JSON.
    /// </summary>
    public sealed class SyncTaskManager : IDisposable
    {
        private const string Path = "/SyncTaskManager/";

        private readonly IDBContext _dbContext;
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        public SyncTaskManager(IDBContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// The address a client posts its tasks to on that server and port.
        /// </summary>
        public static string Url(string server, int port)
        {
            return "http://" + server + ":" + port + Path;
        }

        /// <summary>
        /// Starts listening on server:port; tasks are run until <see cref="Dispose"/>.
        /// </summary>
        public void Start(string server, int port)
        {
            // HttpListener only accepts prefixes that end in "/", which Path provides. Start can
            // be called once, because a second call would add a second prefix and start a second
            // thread.
            _listener.Prefixes.Add(Url(server, port));
            _listener.Start();
            // The thread is a background thread so it does not keep the process alive. It loops
            // until Dispose stops the listener.
            _thread = new Thread(Listen) { IsBackground = true, Name = "SyncTaskManager" };
            _thread.Start();
        }

        public void Dispose()
        {
            // Stop is called only when listening, so Dispose also works before Start. Close
            // releases the listener either way.
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks. When Dispose stops the listener it throws, and the first
                    // catch ends the thread quietly.
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    // Any other listener error while still listening also ends this thread, and no
                    // further requests are taken.
                    return;
                }
                // Each request runs on the thread pool so a long task does not hold up the next
                // request. Tasks may therefore run at the same time on the same _dbContext.
                ThreadPool.QueueUserWorkItem(_ => Run(context));
            }
        }

        private static JArray ReadValues(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                string posted = reader.ReadToEnd();
                // An empty or whitespace body means no posted values. Any other body must be a
                // JSON array, or the parse error comes back as a 500.
                return string.IsNullOrWhiteSpace(posted) ? new JArray() : JArray.Parse(posted);
            }
        }

        private void Run(HttpListenerContext context)
        {
            int status = 200;
            string body;
            try
            {
                string typeName = context.Request.QueryString["type"];
                string methodName = context.Request.QueryString["method"];
                // Type.GetType resolves assembly-qualified names and types of this assembly or the
                // core library. Otherwise every loaded assembly is searched, and the first match
                // wins.
                Type type = Type.GetType(typeName ?? string.Empty)
                    ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName ?? string.Empty)).FirstOrDefault(t => t != null);
                // An overloaded name makes GetMethod throw AmbiguousMatchException, which comes
                // back as a 500.
                MethodInfo method = type?.GetMethod(methodName ?? string.Empty, BindingFlags.Public | BindingFlags.Static);
                if (method == null)
                {
                    status = 404;
                    body = "No public static method " + methodName + " on " + typeName + ".";
                }
                else
                {
                    // The other parameters take the values the client posted (a JSON array), in order.
                    JArray values = ReadValues(context.Request);
                    // Counts the posted values used so far. Only parameters that do not take the
                    // database advance it. Example: for (IDBContext db, Guid id, int n = 5) with
                    // one posted value, the arguments are the database, that Guid, and 5. A
                    // parameter typed object also gets the database. Posted values beyond the
                    // parameters are ignored.
                    int next = 0;
                    object[] arguments = method.GetParameters()
                        .Select(p => p.ParameterType.IsInstanceOfType(_dbContext) ? _dbContext
                            : next < values.Count ? values[next++].ToObject(p.ParameterType)
                            : p.HasDefaultValue ? p.DefaultValue
                            : throw new NotSupportedException("A sync task can only be given the server's database and the values posted; " + p.Name + " is a " + p.ParameterType.Name + "."))
                        .ToArray();
                    object result = method.Invoke(null, arguments);
                    // A void method returns null, which is sent as the JSON text null.
                    body = JsonConvert.SerializeObject(result);
                }
            }
            catch (Exception exception)
            {
                // Invoke wraps the task's own exception in TargetInvocationException. It is
                // unwrapped so the log and the reply show the task's message.
                Exception cause = exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception;
                Logging.LogException(Logging.MyLogger, "Sync task failed.", cause);
                status = 500;
                body = cause.Message;
            }

            // The body is set on every path. ContentLength64 must be the UTF-8 byte count, not the
            // character count.
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = status == 200 ? "application/json" : "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            // Disposing the output stream completes the response.
            using (Stream output = context.Response.OutputStream)
            {
                output.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
