#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Cyretix.As.Oib.Common.Proxy.Logging;

#endregion Using Directives

namespace Cyretix.As.Oib.Common.Utilities
{
    /// <summary>
    /// Opened channels, cached by a caller's name, the contract and the endpoint, so that calls
    /// under the same name share one channel until it breaks or is released.
    /// </summary>
    public class EndpointCache
    {
        private static readonly Dictionary<string, ICommunicationObject> Channels =
            new Dictionary<string, ICommunicationObject>();

        private static string Key(string name, Type contract, string endpoint)
        {
            return name + "|" + contract.FullName + "|" + new Uri(endpoint);
        }

        /// <summary>
        /// The cached channel, or a new opened one when none is cached or the cached one is not
        /// open.
        /// </summary>
        public static T GetChannel<T>(string name, ChannelFactory<T> factory, Logger.LogLevel logLevel)
        {
            var key = Key(name, typeof(T), factory.Endpoint.Address.Uri.ToString());
            lock (Channels)
            {
                ICommunicationObject cached;
                if (Channels.TryGetValue(key, out cached) && cached.State == CommunicationState.Opened)
                {
                    return (T)cached;
                }

                Drop(key);

                var channel = factory.CreateChannel();
                var communicationObject = (ICommunicationObject)channel;
                try
                {
                    communicationObject.Open();
                }
                catch
                {
                    communicationObject.Abort();
                    throw;
                }

                Channels.Add(key, communicationObject);
                Logger.DoLog(logLevel, "EndpointCache.GetChannel({0}): opened a new channel to {1}", name,
                             factory.Endpoint.Address);
                return channel;
            }
        }

        /// <summary>
        /// As above, and sets the channel's operation timeout.
        /// </summary>
        public static T GetChannel<T>(string name, ChannelFactory<T> factory, TimeSpan operationTimeout,
                                      Logger.LogLevel logLevel)
        {
            var channel = GetChannel(name, factory, logLevel);
            ((IContextChannel)channel).OperationTimeout = operationTimeout;
            return channel;
        }

        /// <summary>
        /// Makes the call. A failure other than a fault from the service aborts the channel cached
        /// under the name for the endpoint and drops it, so the next GetChannel opens a new one.
        /// </summary>
        public static TResult DoReliableCall<TResult, TChannel>(string name, string endpoint, Func<TResult> call)
        {
            try
            {
                return call();
            }
            catch (Exception e) when (!(e is FaultException))
            {
                Drop(Key(name, typeof(TChannel), endpoint));
                Logger.DoLog("EndpointCache.DoReliableCall(" + name + "): dropped the channel to " + endpoint,
                             Logger.LogLevel.Warn, e);
                throw;
            }
        }

        public static TResult DoReliableCall<TResult, TChannel, TRequest>(string name, string endpoint,
                                                                          Func<TRequest, TResult> call,
                                                                          TRequest request)
        {
            return DoReliableCall<TResult, TChannel>(name, endpoint, () => call(request));
        }

        /// <summary>
        /// Aborts the channel cached under the key, if any, and drops it.
        /// </summary>
        private static void Drop(string key)
        {
            ICommunicationObject cached;
            lock (Channels)
            {
                if (Channels.TryGetValue(key, out cached))
                {
                    Channels.Remove(key);
                }
            }

            cached?.Abort();
        }

        /// <summary>
        /// Closes every channel cached under the name, aborting one that does not close within the
        /// timeout, and drops them all.
        /// </summary>
        public static void ReleaseAllChannels(string name, TimeSpan timeout)
        {
            List<ICommunicationObject> released;
            lock (Channels)
            {
                var keys = Channels.Keys.Where(key => key.StartsWith(name + "|", StringComparison.Ordinal)).ToList();
                released = keys.Select(key => Channels[key]).ToList();
                keys.ForEach(key => Channels.Remove(key));
            }

            foreach (var channel in released)
            {
                try
                {
                    channel.Close(timeout);
                }
                catch (Exception)
                {
                    channel.Abort();
                }
            }
        }
    }
}
