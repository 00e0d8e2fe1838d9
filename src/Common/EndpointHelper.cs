#region Using Directives

using System;
using System.Configuration;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;

#endregion Using Directives

namespace Cyretix.As.Oib.Common.Utilities
{
    /// <summary>
    /// Application settings and the net.tcp plumbing shared by the proxies.
    /// </summary>
    public static class EndpointHelper
    {
        /// <summary>
        /// Applies to every net.tcp binding built here from then on.
        /// </summary>
        public static bool TcpPortSharingEnabled { get; set; }

        /// <summary>
        /// How many further ports a callback host may try when its port is taken.
        /// </summary>
        public static int TcpPortBandWidth { get; set; } = 10;

        public static string MachineName => Environment.MachineName;

        /// <summary>
        /// The app setting, or the default when it is unset or the configuration cannot be read.
        /// </summary>
        public static string GetAppSettingString(string key, string defaultValue)
        {
            try
            {
                return ConfigurationManager.AppSettings[key] ?? defaultValue;
            }
            catch (ConfigurationErrorsException)
            {
                return defaultValue;
            }
        }

        public static int GetAppSettingInt(string key, int defaultValue)
        {
            int value;
            return int.TryParse(GetAppSettingString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture,
                                out value)
                       ? value
                       : defaultValue;
        }

        /// <summary>
        /// The setting (or the default) clamped to the bounds.
        /// </summary>
        public static int GetAppSettingInt(string key, int defaultValue, int minValue, int maxValue)
        {
            return Math.Min(maxValue, Math.Max(minValue, GetAppSettingInt(key, defaultValue)));
        }

        public static bool GetAppSettingBool(string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(GetAppSettingString(key, null), out value) ? value : defaultValue;
        }

        /// <summary>
        /// A TimeSpan setting such as "00:00:30".
        /// </summary>
        public static TimeSpan GetTS(string key, TimeSpan defaultValue)
        {
            TimeSpan value;
            return TimeSpan.TryParse(GetAppSettingString(key, null), CultureInfo.InvariantCulture, out value)
                       ? value
                       : defaultValue;
        }

        /// <summary>
        /// Puts the machine name where the address's host is localhost, so that the address also
        /// means this machine to others.
        /// </summary>
        public static string ReplaceLocalhost(string address)
        {
            var uri = new UriBuilder(address);
            if (!string.Equals(uri.Host, "localhost", StringComparison.OrdinalIgnoreCase))
            {
                return address;
            }

            uri.Host = MachineName;
            return uri.Uri.ToString();
        }

        /// <summary>
        /// The binding configuration of that name from the application's config, or, for an
        /// empty name, a net.tcp binding with transport security or none.
        /// </summary>
        public static NetTcpBinding CreateTcpBinding(string bindingConfigurationName, bool transportSecurity)
        {
            var binding = string.IsNullOrEmpty(bindingConfigurationName)
                              ? new NetTcpBinding(transportSecurity ? SecurityMode.Transport : SecurityMode.None)
                              : new NetTcpBinding(bindingConfigurationName);
            binding.PortSharingEnabled = TcpPortSharingEnabled;
            return binding;
        }

        /// <summary>
        /// A channel factory for the contract at the address, on a net.tcp binding with the given
        /// timeouts; largeMessages lifts the message size and reader quotas to their maximum.
        /// </summary>
        public static ChannelFactory<T> GetChannelFactoryInternal<T>(string bindingConfigurationName, string endpoint,
                                                                    bool transportSecurity, TimeSpan closeTimeout,
                                                                    TimeSpan openTimeout, TimeSpan receiveTimeout,
                                                                    TimeSpan sendTimeout, bool transactionFlow,
                                                                    bool largeMessages)
        {
            var binding = CreateTcpBinding(bindingConfigurationName, transportSecurity);
            binding.CloseTimeout = closeTimeout;
            binding.OpenTimeout = openTimeout;
            binding.ReceiveTimeout = receiveTimeout;
            binding.SendTimeout = sendTimeout;
            binding.TransactionFlow = transactionFlow;
            if (largeMessages)
            {
                binding.MaxReceivedMessageSize = int.MaxValue;
                binding.MaxBufferSize = int.MaxValue;
                binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            }

            return new ChannelFactory<T>(binding, new EndpointAddress(endpoint));
        }

        /// <summary>
        /// Adds the WellKnownApplicationBehavior to the endpoint, once.
        /// </summary>
        public static void AddWellKnownApplicationBehavior(ServiceEndpoint endpoint)
        {
            if (endpoint.Behaviors.Find<WellKnownApplicationBehavior>() == null)
            {
                endpoint.Behaviors.Add(new WellKnownApplicationBehavior());
            }
        }

        /// <summary>
        /// Lets the serializer of every operation read object graphs of any size, for the lists
        /// the services return.
        /// </summary>
        private class WellKnownApplicationBehavior : IEndpointBehavior
        {
            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
                foreach (var operation in endpoint.Contract.Operations)
                {
                    var serializer = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                    if (serializer != null)
                    {
                        serializer.MaxItemsInObjectGraph = int.MaxValue;
                    }
                }
            }

            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }
    }
}
