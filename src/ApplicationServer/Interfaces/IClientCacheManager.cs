using System.ServiceModel;

namespace ApplicationServer.Interfaces
{
    /// <summary>
    /// The cache manager service of a client workstation; replication only releases its channels.
    /// </summary>
    [ServiceContract]
    public interface IClientCacheManager
    {
    }
}
