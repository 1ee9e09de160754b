using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using ApplicationServer.Interfaces;
using cyviRix.Framework.Net;
using cyviRix.Framework.Replication;

namespace cyviRix.FrameworkBO.Replication
{
    /// <summary>
    /// The master's replication service: hosts IReplicationUtilities (a new service object per call,
    /// <see cref="ReplicationUtilities"/> unless another implementation is named) at an address, with
    /// the binding the cache servers' clients use. Open from construction until disposed.
    /// </summary>
    public sealed class ReplicationServiceHost : IDisposable
    {
        private readonly ServiceHost _host;

        public ReplicationServiceHost(string uri)
            : this(typeof(ReplicationUtilities), uri)
        {
        }

        public ReplicationServiceHost(Type serviceType, string uri)
        {
            _host = new ServiceHost(serviceType);
            _host.AddServiceEndpoint(typeof(IReplicationUtilities), WCFConnectionCache.CreateBinding(), new Uri(uri));
            ServiceBehaviorAttribute behavior = _host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            if (behavior != null)
            {
                behavior.InstanceContextMode = InstanceContextMode.PerCall;
                behavior.ConcurrencyMode = ConcurrencyMode.Multiple;
                behavior.IncludeExceptionDetailInFaults = true;
            }
            ServiceDebugBehavior debug = _host.Description.Behaviors.Find<ServiceDebugBehavior>();
            if (debug == null)
            {
                _host.Description.Behaviors.Add(new ServiceDebugBehavior { IncludeExceptionDetailInFaults = true, HttpHelpPageEnabled = false });
            }
            else
            {
                debug.IncludeExceptionDetailInFaults = true;
                debug.HttpHelpPageEnabled = false;
            }
            _host.Open();
            Uri = uri;
        }

        /// <summary>The address the service answers at.</summary>
        public string Uri { get; }

        public void Dispose()
        {
            try
            {
                _host.Close();
            }
            catch (Exception)
            {
                _host.Abort();
            }
        }
    }
}
