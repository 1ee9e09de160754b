using System;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using Stubs.SqlServer;

namespace ApplicationServer
{
    /// <summary>
    /// Opens the program's database and sets the server runtime context, as the program's start does.
    /// </summary>
    public static class Startup
    {
        /// <summary>Opens the database of that server and name, filled from the data file when it is new.</summary>
        public static IDBContext OpenDatabase(string server, string database, string dataFile)
        {
            Database db = Database.Open(server, database);
            if (db.Data.Tables.Count == 0)
            {
                db.LoadXml(dataFile);
            }
            return new DBContext(server, database);
        }

        /// <summary>Sets the runtime context of this server; licence checks stay on.</summary>
        public static void SetRuntimeContext(string server, int port, string serviceName)
        {
            ServerRuntimeContext.CurrentRuntimeContext = new ServerRuntimeContext(server, port, serviceName, true);
        }
    }
}
