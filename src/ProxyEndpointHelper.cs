/*
 * Supplies the Display Service proxy's configuration, builds its net.tcp addresses and hands out
 * channel factories. Each setting is read once from the application settings through
 * EndpointHelper and kept in a static field. A sentinel value (-1, null or TimeSpan.Zero) marks a
 * field as not yet read. GetChannelFactory reads the four timeout properties, so the first factory
 * build loads them if nothing else has. GetEndpointString and GetCallbackEndpointString take the
 * computer, port and identifier as arguments, so callers pass in values such as ServiceComputer,
 * ServicePort, CallbackIdentifier and CallbackPort.
 */
#region Using Directives

using Cyretix.As.Oib.Common.Utilities;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

#endregion Using Directives

namespace Cyretix.As.Oib.DisplayService.Proxy
{
    /// <summary>
    /// The ProxyEndpointHelper contains methods that provide common processing.
    /// </summary>
    internal class ProxyEndpointHelper : EndpointCache
    {
        /// <summary>
        /// -1 stands for "not read yet"; each getter below replaces it with the configured value
        /// the first time it is accessed.
        /// </summary>
        private static int s_CallbackPortNumber = -1;
        private static int s_ServicePortNumber = -1;
        private static int _nCheckAliveFrequencyDS = -1;
        private static string s_ServiceComputer;
        private static string s_CallbackIdentifier;
        private static bool? s_UnregisterOnDisposeFinalize;

        internal static string CallbackIdentifier
        {
            get
            {
                if (s_CallbackIdentifier == null)
                {
                    // A missing or empty setting falls back to "DSClient", which becomes the first
                    // path segment of callback addresses built by GetCallbackEndpointString.
                    string id = EndpointHelper.GetAppSettingString("Cyretix.As.Oib.DisplayService.Proxy.CallbackIdentifier", "");
                    if (String.IsNullOrEmpty(id))
                    {
                        id = "DSClient";
                    }

                    s_CallbackIdentifier = id;
                }

                return s_CallbackIdentifier;
            }
        }

        internal static int CallbackPort
        {
            get
            {
                if (s_CallbackPortNumber == -1)
                {
                    // When the setting is absent this defaults to 1406, the same default as
                    // ServicePort, so both ends share one port unless configured apart.
                    int port = EndpointHelper.GetAppSettingInt("Cyretix.As.Oib.DisplayService.Proxy.CallbackPort", 1406);

                    s_CallbackPortNumber = port;
                }

                return s_CallbackPortNumber;
            }
        }

        internal static int ServicePort
        {
            get
            {
                if (s_ServicePortNumber == -1)
                {
                    int port = EndpointHelper.GetAppSettingInt("Cyretix.As.Oib.DisplayService.Proxy.ServicePortNumber", 1406);

                    s_ServicePortNumber = port;
                }

                return s_ServicePortNumber;
            }
        }

        internal static string ServiceComputer
        {
            get
            {
                if (s_ServiceComputer == null)
                {
                    // An empty or missing name falls back to "localhost", which GetEndpointString
                    // then passes through EndpointHelper.ReplaceLocalhost.
                    string computer = EndpointHelper.GetAppSettingString("Cyretix.As.Oib.DisplayService.Proxy.ServiceComputerName", "");
                    if (String.IsNullOrEmpty(computer))
                    {
                        computer = "localhost";
                    }

                    s_ServiceComputer = computer;
                }

                return s_ServiceComputer;
            }
        }

        internal static int CheckAliveFrequency
        {
            get
            {
                if (_nCheckAliveFrequencyDS == -1)
                {
                    // When the setting is absent this defaults to 60000; the two extra arguments,
                    // 1000 and int.MaxValue, are not passed by the port lookups.
                    _nCheckAliveFrequencyDS = EndpointHelper.GetAppSettingInt("Cyretix.As.Oib.DisplayService.Proxy.CheckAliveFrequency",
                                                                                60000, 1000, int.MaxValue);
                }

                return _nCheckAliveFrequencyDS;
            }
        }

        internal static bool UnregisterOnDisposeFinalize
        {
            get
            {
                // A nullable bool is used so that a configured false is cached too; with a plain
                // bool there would be no free value to mark "not read".
                if (s_UnregisterOnDisposeFinalize == null)
                {
                    s_UnregisterOnDisposeFinalize
                        = EndpointHelper.GetAppSettingBool("Cyretix.As.Oib.DisplayService.Proxy.UnregisterOnDisposeFinalize", true);
                }
                return s_UnregisterOnDisposeFinalize.Value;
            }
        }

        private static TimeSpan tsReceiveTimeout = TimeSpan.Zero;

        internal static TimeSpan ReceiveTimeout
        {
            get
            {
                // TimeSpan.Zero is the "not read" marker, so a configured zero timeout is looked
                // up again on every access. Absent a setting, the receive timeout is
                // TimeSpan.MaxValue.
                if (tsReceiveTimeout == TimeSpan.Zero)
                {
                    tsReceiveTimeout = EndpointHelper.GetTS("Cyretix.As.Oib.DisplayService.Proxy.ReceiveTimeout", TimeSpan.MaxValue);
                }

                return tsReceiveTimeout;
            }
        }

        private static TimeSpan tsOpenTimeout = TimeSpan.Zero;

        internal static TimeSpan OpenTimeout
        {
            get
            {
                if (tsOpenTimeout == TimeSpan.Zero)
                {
                    tsOpenTimeout = EndpointHelper.GetTS("Cyretix.As.Oib.DisplayService.Proxy.OpenTimeout", TimeSpan.FromSeconds(30));
                }

                return tsOpenTimeout;
            }
        }

        private static TimeSpan tsCloseTimeout = TimeSpan.Zero;

        internal static TimeSpan CloseTimeout
        {
            get
            {
                if (tsCloseTimeout == TimeSpan.Zero)
                {
                    tsCloseTimeout = EndpointHelper.GetTS("Cyretix.As.Oib.DisplayService.Proxy.CloseTimeout", TimeSpan.FromHours(1));
                }

                return tsCloseTimeout;
            }
        }

        private static TimeSpan tsSendTimeout = TimeSpan.Zero;

        internal static TimeSpan SendTimeout
        {
            get
            {
                if (tsSendTimeout == TimeSpan.Zero)
                {
                    tsSendTimeout = EndpointHelper.GetTS("Cyretix.As.Oib.DisplayService.Proxy.SendTimeout", TimeSpan.FromSeconds(30));
                }

                return tsSendTimeout;
            }
        }

        internal static string GetEndpointString(string computerName, int servicePortNumber)
        {
            UriBuilder uri = new UriBuilder("net.tcp",
                                             computerName,
                                             servicePortNumber, "Cyretix.As.OIB.DisplayService");

            return EndpointHelper.ReplaceLocalhost(uri.Uri.ToString());
        }

        internal static string GetCallbackEndpointString(string callbackIdentifier, int portNumber)
        {
            UriBuilder uri = new UriBuilder("net.tcp",
                                             EndpointHelper.MachineName,
                                             portNumber,
                                             callbackIdentifier + "/" + Guid.NewGuid());

            return EndpointHelper.ReplaceLocalhost(uri.Uri.ToString());
        }

        // Returns a usable channel factory for the passed service endpoint using
        // the DS-defined protocol.
        internal static ChannelFactory<T> GetChannelFactory<T>(
                    ChannelFactory<T> factory, string serviceEndpoint)
        {
            // A factory that is Created, Opening or Opened is returned as passed; only a null,
            // Closed, Closing or Faulted one is replaced. The argument itself is not updated, so
            // callers must keep the returned factory.
            if (factory == null || factory.State == CommunicationState.Closed
                || factory.State == CommunicationState.Closing ||
                factory.State == CommunicationState.Faulted)
            {
                factory = EndpointHelper.GetChannelFactoryInternal<T>("",
                                   serviceEndpoint, false, CloseTimeout,
                       OpenTimeout, ReceiveTimeout, SendTimeout, false, true);
                // The well-known behavior is added only to a newly built factory, so a reused
                // factory does not get it added a second time.
                EndpointHelper.AddWellKnownApplicationBehavior(factory.Endpoint);
            }

            return factory;
        }
    }
}
