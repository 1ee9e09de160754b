using System;
using System.IO;
using ApplicationServer;
using cyviRix.Framework.Interfaces;

// Test classes run one after another: Mono 6.8 was seen to crash (SIGSEGV in its reflection invoke of a test
// method) about once in forty runs when the test collections all started at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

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
