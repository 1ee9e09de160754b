using System;
using System.IO;
using ApplicationServer;
using cyviRix.Framework.Interfaces;

namespace FrameworkBO.Tests
{
    /// <summary>
    /// The program's composition root over a fresh database, filled from the shipped data file.
    /// </summary>
    public static class TestRoot
    {
        public const string Server = "127.0.0.1";

        public static string DataFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "PrmData.xml");

        public static IDBContext OpenDatabase()
        {
            Startup.SetRuntimeContext(Server, 8731, "ApplicationServer");
            return Startup.OpenDatabase(Server, "Test" + Guid.NewGuid().ToString("N"), DataFile);
        }

        public static CompositionRoot Create()
        {
            return CompositionRoot.Build(OpenDatabase());
        }
    }
}
