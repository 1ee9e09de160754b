using System;

namespace cyviRix.Framework.Context
{
    /// <summary>
    /// The session of a signed-in client with the Mobile API gateway: the gateway address, the API
    /// key and the token the gateway issued for the session.
    /// </summary>
    public interface IClientRuntimeContext
    {
        Guid MobileToken { get; }

        string MobileAPIKey { get; }

        string MobileUrl { get; }
    }
}
