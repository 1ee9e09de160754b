using System;

namespace cyviRix.Framework.Context
{
    /// <summary>
    /// The Mobile API session of the client being served. It is set when the client signs in to the
    /// gateway (<see cref="CurrentRuntimeContext"/>); services that call the gateway on the client's
    /// behalf are given it.
    /// </summary>
    public class ClientRuntimeContext : IClientRuntimeContext
    {
        public Guid MobileToken { get; set; }

        public string MobileAPIKey { get; set; }

        public string MobileUrl { get; set; }

        /// <summary>
        /// The session of the client signed in last; null before any sign-in.
        /// </summary>
        public static ClientRuntimeContext CurrentRuntimeContext { get; set; }
    }
}
