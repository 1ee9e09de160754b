using System;
using System.ServiceModel;

namespace cyviRix.Framework.Net
{
    /// <summary>
    /// A client channel to a WCF service of contract <typeparamref name="T"/>, as
    /// <see cref="WCFConnectionCache"/> hands it out, with the handlers attached to its Faulted and
    /// Closed events while it is in use.
    /// </summary>
    public sealed class WCFClientChannel<T> where T : class
    {
        private EventHandler _faulted;
        private EventHandler _closed;

        internal WCFClientChannel(string uri, T channel, bool cached)
        {
            Uri = uri;
            Channel = channel;
            Cached = cached;
        }

        /// <summary>The service's address.</summary>
        public string Uri { get; }

        /// <summary>The channel to call the service's operations on.</summary>
        public T Channel { get; }

        internal bool Cached { get; }

        internal IClientChannel ClientChannel
        {
            get { return (IClientChannel)Channel; }
        }

        internal void Attach(EventHandler faulted, EventHandler closed)
        {
            Detach();
            _faulted = faulted;
            _closed = closed;
            if (_faulted != null)
            {
                ClientChannel.Faulted += _faulted;
            }
            if (_closed != null)
            {
                ClientChannel.Closed += _closed;
            }
        }

        internal void Detach()
        {
            if (_faulted != null)
            {
                ClientChannel.Faulted -= _faulted;
                _faulted = null;
            }
            if (_closed != null)
            {
                ClientChannel.Closed -= _closed;
                _closed = null;
            }
        }
    }
}
