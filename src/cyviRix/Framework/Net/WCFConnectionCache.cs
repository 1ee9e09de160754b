using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace cyviRix.Framework.Net
{
    /// <summary>
    /// Client channels to the WCF services of other application servers (BasicHttpBinding). A
    /// channel factory is kept per contract and address, and channels given back in good order are
    /// kept open for the next caller; a channel closed after a failure is not reused.
    /// </summary>
    public static class WCFConnectionCache
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<string, ChannelFactory> Factories = new Dictionary<string, ChannelFactory>();
        private static readonly Dictionary<string, Stack<object>> Idle = new Dictionary<string, Stack<object>>();

        /// <summary>
        /// The binding of the application servers' services, for clients and hosts alike: plain
        /// HTTP, messages and arrays large enough for the replication files sent in Base64.
        /// </summary>
        public static Binding CreateBinding()
        {
            return new BasicHttpBinding
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                MaxBufferPoolSize = int.MaxValue,
                ReaderQuotas = new XmlDictionaryReaderQuotas
                {
                    MaxArrayLength = int.MaxValue,
                    MaxStringContentLength = int.MaxValue,
                    MaxBytesPerRead = int.MaxValue,
                    MaxDepth = 64,
                    MaxNameTableCharCount = int.MaxValue
                },
                OpenTimeout = TimeSpan.FromMinutes(1),
                SendTimeout = TimeSpan.FromMinutes(30),
                ReceiveTimeout = TimeSpan.FromMinutes(30),
                CloseTimeout = TimeSpan.FromMinutes(1)
            };
        }

        /// <summary>A channel to the service at uri, taken from the cache when one is free.</summary>
        public static WCFClientChannel<T> GetClient<T>(string uri) where T : class
        {
            return GetClient<T>(uri, null, null, true);
        }

        /// <summary>
        /// A channel to the service at uri. The faulted and closed handlers (else those of the
        /// thread's open <see cref="WCFChannelOperationContext"/>) are attached to it until it is given
        /// back. A cached channel comes from, and goes back to, the cache.
        /// </summary>
        public static WCFClientChannel<T> GetClient<T>(string uri, EventHandler faulted, EventHandler closed, bool cached) where T : class
        {
            if (string.IsNullOrEmpty(uri))
            {
                throw new ArgumentException("No address was given for the " + typeof(T).Name + " service.", nameof(uri));
            }
            string key = Key<T>(uri);
            T channel = null;
            if (cached)
            {
                lock (Sync)
                {
                    if (Idle.TryGetValue(key, out Stack<object> idle))
                    {
                        while (channel == null && idle.Count > 0)
                        {
                            var candidate = (T)idle.Pop();
                            if (((IClientChannel)candidate).State == CommunicationState.Opened)
                            {
                                channel = candidate;
                            }
                            else
                            {
                                ((IClientChannel)candidate).Abort();
                            }
                        }
                    }
                }
            }
            if (channel == null)
            {
                channel = Factory<T>(key, uri).CreateChannel();
                try
                {
                    ((IClientChannel)channel).Open();
                }
                catch
                {
                    ((IClientChannel)channel).Abort();
                    throw;
                }
            }
            var client = new WCFClientChannel<T>(uri, channel, cached);
            WCFChannelOperationContext context = WCFChannelOperationContext.Current;
            client.Attach(faulted ?? context?.Faulted, closed ?? context?.Closed);
            return client;
        }

        public static void Invoke<T>(Action<T> action, WCFClientChannel<T> client) where T : class
        {
            action(client.Channel);
        }

        public static R Invoke<T, R>(Func<T, R> func, WCFClientChannel<T> client) where T : class
        {
            return func(client.Channel);
        }

        /// <summary>
        /// Calls the service at uri on a channel of its own (see <see cref="GetClient{T}(string, EventHandler, EventHandler, bool)"/>)
        /// and gives the channel back: kept for reuse after a result or a fault the service sent,
        /// closed after any other failure. A timeout, when given, limits this call.
        /// </summary>
        public static R Invoke<T, R>(Func<T, R> func, string uri, EventHandler faulted, EventHandler closed, TimeSpan? timeout, bool cached) where T : class
        {
            WCFClientChannel<T> client = GetClient<T>(uri, faulted, closed, cached);
            bool close = false;
            try
            {
                if (timeout.HasValue)
                {
                    ((IContextChannel)client.Channel).OperationTimeout = timeout.Value;
                }
                return func(client.Channel);
            }
            catch (Exception exception)
            {
                close = !(exception is FaultException);
                throw;
            }
            finally
            {
                if (close)
                {
                    DisposeAndCloseClient(client);
                }
                else
                {
                    DisposeClient(client);
                }
            }
        }

        /// <summary>Gives the channel back: kept open for reuse when it is cached and in good order, else closed.</summary>
        public static void DisposeClient<T>(WCFClientChannel<T> client) where T : class
        {
            if (client == null)
            {
                return;
            }
            client.Detach();
            if (client.Cached && client.ClientChannel.State == CommunicationState.Opened)
            {
                lock (Sync)
                {
                    string key = Key<T>(client.Uri);
                    if (!Idle.TryGetValue(key, out Stack<object> idle))
                    {
                        Idle.Add(key, idle = new Stack<object>());
                    }
                    idle.Push(client.Channel);
                }
                return;
            }
            Close(client.ClientChannel);
        }

        /// <summary>Closes the channel (aborts it when it cannot be closed); it is not reused.</summary>
        public static void DisposeAndCloseClient<T>(WCFClientChannel<T> client) where T : class
        {
            if (client == null)
            {
                return;
            }
            client.Detach();
            Close(client.ClientChannel);
        }

        private static void Close(IClientChannel channel)
        {
            try
            {
                if (channel.State == CommunicationState.Opened)
                {
                    channel.Close();
                }
                else
                {
                    channel.Abort();
                }
            }
            catch (Exception)
            {
                channel.Abort();
            }
        }

        private static ChannelFactory<T> Factory<T>(string key, string uri) where T : class
        {
            lock (Sync)
            {
                if (!Factories.TryGetValue(key, out ChannelFactory factory))
                {
                    factory = new ChannelFactory<T>(CreateBinding(), new EndpointAddress(uri));
                    Factories.Add(key, factory);
                }
                return (ChannelFactory<T>)factory;
            }
        }

        private static string Key<T>(string uri)
        {
            return typeof(T).FullName + "|" + uri;
        }
    }
}
