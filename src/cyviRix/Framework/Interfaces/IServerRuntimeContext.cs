using System.Collections.Generic;

namespace cyviRix.Framework.Interfaces
{
    /// <summary>
    /// What a hosted service needs to know about the running application server: its Mobile API
    /// settings and the practice databases its job engine serves.
    /// </summary>
    public interface IServerRuntimeContext
    {
        /// <summary>
        /// The Mobile API (gateway) settings of this server; null when none are configured.
        /// </summary>
        MobileApiSettings MobileAPISettings { get; }

        /// <summary>
        /// The practice databases whose jobs this server runs.
        /// </summary>
        IEnumerable<IDBContext> JobEngineClients { get; }
    }
}
