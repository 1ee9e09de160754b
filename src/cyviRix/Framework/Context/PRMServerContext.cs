using System;
using System.Net.Sockets;

namespace cyviRix.Framework.Context
{
    /// <summary>
    /// A PRM application server that work can be handed to.
    /// </summary>
    public class PRMServerContext : ServerContext
    {
        public PRMServerContext(string server, int port)
            : base(server, port)
        {
        }

        /// <summary>
        /// The PRM database of this server.
        /// </summary>
        public DBContext PrmDatabase { get; set; }

        /// <summary>
        /// The address of this server's replication service (IReplicationUtilities); null for the
        /// server the code runs on.
        /// </summary>
        public string GetURI { get; set; }

        /// <summary>
        /// True when the server answers on the port of <see cref="GetURI"/> (tried for up to two
        /// seconds), and always for the server the code runs on.
        /// </summary>
        public bool IsServerConnected
        {
            get
            {
                if (string.IsNullOrEmpty(GetURI))
                {
                    return true;
                }
                Uri uri = new Uri(GetURI);
                try
                {
                    using (var client = new TcpClient())
                    {
                        IAsyncResult connecting = client.BeginConnect(uri.Host, uri.Port, null, null);
                        if (!connecting.AsyncWaitHandle.WaitOne(2000))
                        {
                            return false;
                        }
                        client.EndConnect(connecting);
                        return client.Connected;
                    }
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }
    }
}
