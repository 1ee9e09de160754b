using System;
using System.Configuration;
using System.IO;
using System.Threading;
using cyviRix.Framework.Context;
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
            XmlConfigurator.Configure();
            var settings = ConfigurationManager.AppSettings;
            string server = settings["DatabaseServer"];
            string database = settings["DatabaseName"];
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["DataFile"]);

            Startup.SetRuntimeContext(server, int.Parse(settings["ServerPort"]), settings["ServiceName"]);
            var dbContext = Startup.OpenDatabase(server, database, dataFile);
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };

            using (CompositionRoot root = CompositionRoot.Build(dbContext))
            {
                Log.Info($"Application server started: database {database} on {server}.");
                stopped.WaitOne();
                Log.Info("Application server stopping.");
            }
            return 0;
        }
    }
}
