using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Context
{
    /// <summary>
    /// An application server: its host name and port.
    /// </summary>
    public class ServerContext : IContext
    {
        public ServerContext(string server, int port)
        {
            Server = server;
            Port = port;
        }

        public string Server { get; }

        public int Port { get; }
    }
}
