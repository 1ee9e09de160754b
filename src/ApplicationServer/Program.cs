/*
 * Reads the server, database, port, role and data file from the app settings. It sets the server
 * runtime context, opens the database, and points the job engine and mobile API settings at it.
 * Inside one composition root it starts the sync tasks and, by role, hosts the replication service
 * (Master) or runs the replication scheduler on a background thread against the master (Cache).
 * After Ctrl+C it stops the scheduler and host; the using blocks then dispose the sync tasks and
 * the root.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.Framework.Replication;
using cyviRix.Framework.Service;
using cyviRix.FrameworkBO.Replication;
using log4net;
using log4net.Config;

namespace ApplicationServer
{
    /// <summary>
    /// The application server: opens the database its settings name, builds the composition root, starts the
    /// service tasks that its role calls for, and runs until it is stopped (Ctrl+C).
    /// </summary>
    public static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

        public static int Main(string[] args)
        {
            // log4net is configured from the application config before anything is logged.
            XmlConfigurator.Configure();
            var settings = ConfigurationManager.AppSettings;
            string server = settings["DatabaseServer"];
            string database = settings["DatabaseName"];
            // A missing or non-numeric ServerPort makes int.Parse throw here, before the database
            // is opened.
            int port = int.Parse(settings["ServerPort"]);
            string role = settings["ReplicationRole"];
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["DataFile"]);

            Startup.SetRuntimeContext(server, port, settings["ServiceName"]);
            IDBContext dbContext = Startup.OpenDatabase(server, database, dataFile);
            // This reads the context that SetRuntimeContext stored above, so the two calls must
            // stay in this order.
            ServerRuntimeContext runtimeContext = ServerRuntimeContext.CurrentRuntimeContext;
            // The job engine is given only this one database.
            runtimeContext.JobEngineClients = new List<IDBContext> { dbContext };
            runtimeContext.MobileAPISettings = new MobileApiSettings
            {
                Server = server,
                Database = database,
                GatewayUrl = settings["MobileGatewayUrl"],
                GatewayId = settings["MobileGatewayId"],
                ApiKey = settings["MobileApiKey"],
                GatewayApiKey = settings["MobileGatewayApiKey"],
                Port = int.Parse(settings["MobileApiPort"])
            };

            var stopped = new ManualResetEvent(false);
            // Setting e.Cancel keeps Ctrl+C from ending the process at once, so the shutdown steps
            // after WaitOne can run.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };

            // The using blocks dispose syncTasks first and the root last.
            using (CompositionRoot root = CompositionRoot.Build(dbContext))
            using (var syncTasks = new SyncTaskManager(dbContext))
            {
                syncTasks.Start(server, port);
                ReplicationServiceHost replicationHost = null;
                ReplicationScheduler scheduler = null;
                Thread schedulerThread = null;
                // The role compare is exact and case-sensitive; any other value, or a missing one,
                // runs only the sync tasks.
                if (role == "Master")
                {
                    replicationHost = new ReplicationServiceHost(settings["ReplicationServiceUri"]);
                }
                else if (role == "Cache")
                {
                    // Pairs this server's database with the master's server, database and service
                    // URI. bool.Parse throws unless ReplicationVersionCheck is "true" or "false",
                    // ignoring case.
                    var servers = new PRMServerPairContext(
                        new PRMServerContext(server, port) { PrmDatabase = (DBContext)dbContext },
                        new PRMServerContext(settings["MasterDatabaseServer"], int.Parse(settings["MasterServerPort"]))
                        {
                            PrmDatabase = new DBContext(settings["MasterDatabaseServer"], settings["MasterDatabaseName"]),
                            GetURI = settings["MasterServiceUri"]
                        },
                        bool.Parse(settings["ReplicationVersionCheck"]));
                    // The scheduler is not registered; the container builds it as an unregistered
                    // concrete class.
                    scheduler = root.GetInstance<ReplicationScheduler>();
                    schedulerThread = new Thread(() =>
                    {
                        try
                        {
                            scheduler.Start(new object[0], new IContext[] { servers });
                        }
                        catch (Exception e)
                        {
                            // A scheduler failure is only logged; the thread ends but the server
                            // keeps running.
                            Log.Error("Replication scheduler ended.", e);
                        }
                    }) { IsBackground = true, Name = "ReplicationScheduler" };
                    schedulerThread.Start();
                }

                Log.Info($"Application server started: database {database} on {server}, replication role {role}.");
                stopped.WaitOne();
                Log.Info("Application server stopping.");

                if (scheduler != null)
                {
                    scheduler.Cancel = true;
                    ReplicationScheduler.ForceReplicationNow((DBContext)dbContext);
                    // Waits at most 60 seconds; after that Main goes on whether or not the
                    // scheduler has ended.
                    schedulerThread.Join(TimeSpan.FromSeconds(60));
                }
                // Only the Master role has a host to dispose.
                replicationHost?.Dispose();
            }
            // Returns 0 even when the scheduler ended with an error.
            return 0;
        }
    }
}
