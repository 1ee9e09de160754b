/*
 * Records an application server: its type, server name and port, the database server and database
 * name, its service name, install path and version, and when it last connected. Rows are keyed by
 * AppServerUid.
 */
using System;
using System.Data;
using Neo.Core;
using Neo.Framework;

namespace cyviRix.Prm.BusinessObject
{
    [Entity(PrimaryKey = "AppServerUid")]
    public partial class ListAppServer : EntityObject
    {
        public ListAppServer(DataRow row, ObjectContext context) : base(row, context) { }
        public Guid AppServerUid { get => Get<Guid>(); set => Set(value); }
        public string Type { get => Get<string>(); set => Set(value); }
        public string AppServerName { get => Get<string>(); set => Set(value); }
        public int Port { get => Get<int>(); set => Set(value); }
        public string DBServerName { get => Get<string>(); set => Set(value); }
        public string DBName { get => Get<string>(); set => Set(value); }
        public string AppServiceName { get => Get<string>(); set => Set(value); }
        public string InstallPath { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Version is free text; nothing here parses or compares it.
        /// </summary>
        public string Version { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// This is a plain DateTime with no nullable twin, unlike the Null properties of some other
        /// entities here.
        /// </summary>
        public DateTime LastConnectedDate { get => Get<DateTime>(); set => Set(value); }
    }

    public class ListAppServerFactory : ObjectFactory<ListAppServer>
    {
        public ListAppServerFactory(ObjectContext context) : base(context) { }
    }
}
