/*
 * Runs WCF callback services, each on a background thread of its own. The starting thread blocks
 * until the host thread has opened its ServiceHost or failed to. After that the host thread blocks
 * until it is told to stop, then closes the host and ends. When a port is in use, Open moves up
 * through a range of ports. A static dictionary, locked on every use, maps each thread's managed
 * id to its HostThread, and that id is the handle StopCallback uses to find and stop the host.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Cyretix.As.Oib.Common.Proxy.Logging;

#endregion Using Directives

namespace Cyretix.As.Oib.Common.Utilities
{
    /// <summary>
    /// Hosts a callback service on a thread of its own until it is stopped.
    /// </summary>
    public static class ThreadedCallbackHost
    {
        /// <summary>
        /// Holds only hosts that opened successfully, keyed by ManagedThreadId.
        /// </summary>
        private static readonly Dictionary<int, HostThread> Hosts = new Dictionary<int, HostThread>();

        /// <summary>
        /// Opens the service at the endpoint or, while its port is taken, at the next port, up to
        /// EndpointHelper.TcpPortBandWidth ports further. Gives back the address opened and
        /// returns the id of the host's thread; throws when no port opens.
        /// </summary>
        public static int StartCallback(string endpoint, string bindingConfigurationName, Type serviceType,
                                        Type contractType, bool transportSecurity, out string openedEndpoint)
        {
            // hostThread, opened, failure and address are captured by the thread's lambda. They
            // are written on the host thread and read here only after opened.WaitOne returns, so
            // the reads see the values written.
            var hostThread = new HostThread();
            var opened = new ManualResetEvent(false);
            Exception failure = null;
            string address = null;

            // A background thread, so a host that is never stopped does not keep the process
            // alive.
            hostThread.Thread = new Thread(() =>
            {
                try
                {
                    address = hostThread.Open(endpoint, bindingConfigurationName, serviceType, contractType,
                                              transportSecurity);
                }
                catch (Exception e)
                {
                    failure = e;
                }

                // Set whether Open succeeded or threw, so the WaitOne in StartCallback cannot wait
                // forever. It is set before RunUntilStopped starts blocking.
                opened.Set();
                if (failure == null)
                {
                    hostThread.RunUntilStopped();
                }
            }) {IsBackground = true, Name = "ThreadedCallbackHost"};

            hostThread.Thread.Start();
            // No timeout: the wait lasts as long as Open keeps trying ports.
            opened.WaitOne();
            if (failure != null)
            {
                // By this point the host thread has already returned, because a failure skips
                // RunUntilStopped.
                throw new CommunicationException("Could not open the callback service at " + endpoint, failure);
            }

            lock (Hosts)
            {
                // The host is registered only after it opened, so StopCallback on a failed start
                // finds nothing and returns.
                Hosts.Add(hostThread.Thread.ManagedThreadId, hostThread);
            }

            Logger.DoLog("ThreadedCallbackHost.StartCallback(): opened {0}", address);
            openedEndpoint = address;
            return hostThread.Thread.ManagedThreadId;
        }

        /// <summary>
        /// Closes the host of that thread (aborting it past the timeout) and waits for the thread
        /// up to the timeout.
        /// </summary>
        public static void StopCallback(int threadId, TimeSpan timeout)
        {
            HostThread hostThread;
            lock (Hosts)
            {
                if (!Hosts.TryGetValue(threadId, out hostThread))
                {
                    return;
                }

                Hosts.Remove(threadId);
            }

            // Called outside the lock, so the Join inside Stop does not block other starts and
            // stops.
            hostThread.Stop(timeout);
        }

        private class HostThread
        {
            private readonly ManualResetEvent _stop = new ManualResetEvent(false);
            private ServiceHost _host;
            private TimeSpan _closeTimeout;

            public Thread Thread;

            public string Open(string endpoint, string bindingConfigurationName, Type serviceType, Type contractType,
                               bool transportSecurity)
            {
                var uri = new UriBuilder(endpoint);
                // Example: with a first port of 8000 and TcpPortBandWidth 10, the filter below
                // allows the next port while the port is below 8010. Ports 8000 to 8010 (eleven
                // ports) are tried, and a taken 8010 is rethrown.
                var firstPort = uri.Port;
                while (true)
                {
                    var address = uri.Uri.ToString();
                    // A new ServiceHost on each try, because a communication object that failed to
                    // open cannot be opened again.
                    var host = new ServiceHost(serviceType);
                    host.AddServiceEndpoint(contractType,
                                            EndpointHelper.CreateTcpBinding(bindingConfigurationName, transportSecurity),
                                            address);
                    try
                    {
                        host.Open();
                        _host = host;
                        return address;
                    }
                    catch (Exception e) when (PortTaken(e) && uri.Port < firstPort + EndpointHelper.TcpPortBandWidth)
                    {
                        // The failed host is aborted before the next port is tried, so its
                        // resources are released.
                        host.Abort();
                        Logger.DoLog("ThreadedCallbackHost: port {0} is taken, trying the next one", uri.Port);
                        uri.Port++;
                    }
                    catch
                    {
                        // Any other failure, or a taken last port, is rethrown to the thread's
                        // catch, which turns it into StartCallback's failure.
                        host.Abort();
                        throw;
                    }
                }
            }

            public void RunUntilStopped()
            {
                // Blocks the host thread until Stop sets the event.
                _stop.WaitOne();
                try
                {
                    // _closeTimeout is read only after _stop is set, and Stop writes it before
                    // setting _stop.
                    _host.Close(_closeTimeout);
                }
                catch (Exception)
                {
                    _host.Abort();
                }
            }

            public void Stop(TimeSpan timeout)
            {
                // Written before _stop.Set so that RunUntilStopped closes the host with this
                // timeout.
                _closeTimeout = timeout;
                _stop.Set();
                // The same timeout as the close, so if the close takes that long the Join can
                // return before the thread ends.
                Thread.Join(timeout);
            }

            private static bool PortTaken(Exception e)
            {
                // Walks the inner exceptions because the socket error can be nested inside the
                // exception the host throws.
                for (; e != null; e = e.InnerException)
                {
                    if (e is AddressAlreadyInUseException
                        || (e as SocketException)?.SocketErrorCode == SocketError.AddressAlreadyInUse)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
