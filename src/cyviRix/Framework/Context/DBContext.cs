using System.Data.SqlClient;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Util;
using Neo.Core;
using Neo.Database;

namespace cyviRix.Framework.Context
{
    /// <summary>
    /// A PRM database named by its server and database name. It is serializable, as replication
    /// sends the master's database with each call to the master.
    /// </summary>
    [System.Serializable]
    public class DBContext : IDBContext, IContext
    {
        public DBContext(string server, string database)
        {
            Server = server;
            Database = database;
        }

        public string Server { get; }

        public string Database { get; }

        /// <summary>
        /// The connection string of this database (integrated security).
        /// </summary>
        public string ConnectString
        {
            get
            {
                var builder = new SqlConnectionStringBuilder
                {
                    DataSource = Server ?? string.Empty,
                    InitialCatalog = Database ?? string.Empty,
                    IntegratedSecurity = true
                };
                return builder.ConnectionString;
            }
        }

        /// <summary>
        /// Opens a new object context on this database. The caller owns and disposes it.
        /// </summary>
        public ObjectContext GetObjectContext(string name, bool newConnection = false)
        {
            Logging.MyLogger.DebugFormat("Opening object context '{0}' on {1}/{2}.", name, Server, Database);
            return new ObjectContext(new DbDataStore(Server, Database));
        }
    }
}
