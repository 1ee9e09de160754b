/*
 * Exposes the process-wide ServerRuntimeContext through IServerRuntimeContextRepository. It reads
 * the static property on every get, so a context set later is still seen.
 */
using System.Collections.Generic;
using cyviRix.Framework.Interfaces;

namespace cyviRix.Framework.Context
{
    /// <summary>
    /// Gives the runtime context that the program set for this process
    /// (<see cref="ServerRuntimeContext.CurrentRuntimeContext"/>); null before it is set.
    /// </summary>
    public class ServerRuntimeContextRepository : IServerRuntimeContextRepository
    {
        public IServerRuntimeContext CurrentRuntimeContext
        {
            get
            {
                ServerRuntimeContext current = ServerRuntimeContext.CurrentRuntimeContext;
                // A new wrapper is made on each read. It keeps a reference to the context rather
                // than a copy, so later changes to its settings or job clients show through.
                return current == null ? null : new RuntimeContext(current);
            }
        }

        /// <summary>
        /// Lets callers see only the Mobile API settings and the job engine databases of the server
        /// context.
        /// </summary>
        private sealed class RuntimeContext : IServerRuntimeContext
        {
            private readonly ServerRuntimeContext _context;

            public RuntimeContext(ServerRuntimeContext context)
            {
                _context = context;
            }

            public MobileApiSettings MobileAPISettings => _context.MobileAPISettings;

            public IEnumerable<IDBContext> JobEngineClients => _context.JobEngineClients;
        }
    }
}
