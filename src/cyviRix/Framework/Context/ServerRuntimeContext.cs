using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using cyviRix.Framework.Interfaces;
using Neo.Core;

namespace cyviRix.Framework.Context
{
    /// <summary>
    /// The running application server: where it listens, its service name and whether it enforces
    /// the licence. The program sets <see cref="CurrentRuntimeContext"/> at start.
    /// </summary>
    public class ServerRuntimeContext : ServerContext
    {
        /// <summary>
        /// The AppDomain data slot that holds the current runtime context as well.
        /// </summary>
        private const string AppDomainDataName = "RuntimeContext";

        private static ServerRuntimeContext _currentRuntimeContext;

        public ServerRuntimeContext(string server, int port, string serviceName, bool validateLicense)
            : base(server, port)
        {
            ServiceName = serviceName;
            ValidateLicense = validateLicense;
        }

        /// <summary>
        /// The runtime context of this process. Setting it also stores it in the AppDomain data slot
        /// "RuntimeContext", where the licence check reads it.
        /// </summary>
        public static ServerRuntimeContext CurrentRuntimeContext
        {
            get { return _currentRuntimeContext; }
            set
            {
                _currentRuntimeContext = value;
                AppDomain.CurrentDomain.SetData(AppDomainDataName, value);
            }
        }

        public string ServiceName { get; }

        /// <summary>
        /// The Mobile API (gateway) settings of this server, set at start from its configuration.
        /// </summary>
        public MobileApiSettings MobileAPISettings { get; set; }

        /// <summary>
        /// The practice databases whose jobs this server runs; empty until the program sets them.
        /// </summary>
        public IEnumerable<IDBContext> JobEngineClients { get; set; } = new List<IDBContext>();

        /// <summary>
        /// True when the database licence is validated.
        /// </summary>
        public bool ValidateLicense { get; }

        /// <summary>
        /// The version of the named assembly file ("cyviRix.Prm.BusinessObject.dll"): taken from the
        /// loaded assembly of that name, else from the file in the application folder. Empty when
        /// neither is found.
        /// </summary>
        public string GetAssemblyVersion(string dll)
        {
            string assemblyName = Path.GetFileNameWithoutExtension(dll);
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase));
            if (loaded != null)
            {
                return loaded.GetName().Version.ToString();
            }

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll);
            if (File.Exists(path))
            {
                return AssemblyName.GetAssemblyName(path).Version.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// The schema version of a PRM database, as its procedure dbo.GetPRMDBVersion returns it.
        /// Empty when the procedure returns nothing.
        /// </summary>
        public string GetPRMDBVersion(IDBContext prmDatabase)
        {
            using (ObjectContext context = prmDatabase.GetObjectContext("GetPRMDBVersion", true))
            {
                object result = context.ExecuteScalar("dbo.GetPRMDBVersion", new List<IDataParameter>());
                return (result == null || result == DBNull.Value)
                    ? string.Empty
                    : Convert.ToString(result, CultureInfo.InvariantCulture);
            }
        }
    }
}
