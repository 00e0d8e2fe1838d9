/*
 * Wraps a WCF conversation with a display service. The constructor hosts a local callback
 * endpoint, registers with the service and starts a periodic ping, and the public methods then
 * send, update, revoke and query messages. Each request to the service takes a channel from
 * GetChannel, which keeps the ChannelFactory under a per-instance lock, and runs the call through
 * EndpointCache.DoReliableCall with the fixed key "DisplayServiceClient". CheckAlive tracks
 * reachability in IsServiceAlive and raises ServiceConnected or ServiceUnreachable when that flag
 * flips. After a failed ping it drops the channels, so the next GetChannel starts from a null
 * factory. Dispose and the finalizer either unregister from the service or only stop the callback
 * host, depending on a constructor flag.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Timers;
using Cyretix.As.Oib.Common.Proxy.Logging;
using Cyretix.As.Oib.Common.Utilities;
using Cyretix.As.Oib.DisplayService.Contracts.Data;
using Cyretix.As.Oib.DisplayService.Contracts.Data.Types;
using Cyretix.As.Oib.DisplayService.Contracts.Faults;
using Cyretix.As.Oib.DisplayService.Contracts.Messages;
using Cyretix.As.Oib.DisplayService.Contracts.Service;
using Cyretix.As.Oib.DisplayService.Proxy.Architecture.Callback;

#endregion


namespace Cyretix.As.Oib.DisplayService.Proxy.Architecture.Objects
{
    /// <summary>
    ///   A proxy to the DisplayService.
    /// </summary>
    public class DisplayServiceClient : IDisposable
    {
        #region "static"

        /// <summary>
        /// Static, so one lock serves every instance in the process. CheckAlive holds it for a
        /// whole ping, so pings from several clients run one after another rather than side by
        /// side.
        /// </summary>
        private static readonly object LockObject = new object();

        #endregion

        /// <summary>
        /// Per-instance lock for _factory. GetChannel and ClearProxy both take it, so no channel is
        /// requested while the factory is being released and set to null.
        /// </summary>
        private readonly object _lockObjectFactory = new object();
        /// <summary>
        /// Field initializers run inside the constructor, so this captures the context of the
        /// thread that creates the client. On a plain worker or thread-pool thread it is null, and
        /// events are then raised directly on the thread that fires them.
        /// </summary>
        private readonly SynchronizationContext _sync = SynchronizationContext.Current;
        /// <summary>
        /// Created with the instance but not running yet. StartCheckAliveTimer sets its interval
        /// and handler, and the handler's finally block is what first sets Enabled to true.
        /// </summary>
        private readonly System.Timers.Timer _timerCheckAlive = new System.Timers.Timer();
        /// <summary>
        /// -1 means no callback host is running. StartCallbackService only starts a host while the
        /// field holds -1, and StopCallbackService resets it, so repeated calls to either do
        /// nothing extra.
        /// </summary>
        private int _callbackThreadId = -1;
        /// <summary>
        /// Public writable field, read each time an event is raised. Setting it to false makes
        /// handlers run on the firing thread even when a context was captured at construction.
        /// </summary>
        public bool MarshalEventsToSessionCreatorThread = true;

        /// <summary>
        /// Takes every setting from ProxyEndpointHelper and EndpointHelper and passes Guid.Empty as
        /// the id, so RegisterClient asks the service for a new registration.
        /// </summary>
        public DisplayServiceClient() : this(ProxyEndpointHelper.ServiceComputer,
                                             ProxyEndpointHelper.ServicePort,
                                             ProxyEndpointHelper.CallbackIdentifier,
                                             ProxyEndpointHelper.CallbackPort,
                                             Guid.Empty,
                                             EndpointHelper.TcpPortSharingEnabled,
                                             EndpointHelper.TcpPortBandWidth,
                                             ProxyEndpointHelper.UnregisterOnDisposeFinalize)
        {
        }

        /// <summary>
        /// Same defaults as the parameterless constructor. The caller decides whether Dispose and
        /// the finalizer unregister from the service or only stop the local callback host.
        /// </summary>
        public DisplayServiceClient(bool unregisterOnDisposeFinalize) : this(ProxyEndpointHelper.ServiceComputer,
                                                                             ProxyEndpointHelper.ServicePort,
                                                                             ProxyEndpointHelper.CallbackIdentifier,
                                                                             ProxyEndpointHelper.CallbackPort,
                                                                             Guid.Empty,
                                                                             EndpointHelper.TcpPortSharingEnabled,
                                                                             EndpointHelper.TcpPortBandWidth,
                                                                             unregisterOnDisposeFinalize)
        {
        }

        /// <summary>
        /// The service port defaults to 1406 when only the computer name is given. Callback
        /// settings, port sharing, bandwidth and the unregister flag come from the helper classes.
        /// </summary>
        public DisplayServiceClient(string serviceComputerName, int servicePortNumber = 1406) : this(serviceComputerName,
                                                                                                     servicePortNumber,
                                                                                                     ProxyEndpointHelper.CallbackIdentifier,
                                                                                                     ProxyEndpointHelper.CallbackPort,
                                                                                                     Guid.Empty,
                                                                                                     EndpointHelper.TcpPortSharingEnabled,
                                                                                                     EndpointHelper.TcpPortBandWidth,
                                                                                                     ProxyEndpointHelper.UnregisterOnDisposeFinalize)
        {
        }

        /// <summary>
        /// Lets the caller pick the service address and the callback identifier and port. The id is
        /// Guid.Empty, so a fresh registration is requested.
        /// </summary>
        public DisplayServiceClient(string serviceComputerName, int servicePortNumber, string callbackIdentifier, int callbackPortNumber) : this(serviceComputerName,
                                                                                                                                                 servicePortNumber,
                                                                                                                                                 callbackIdentifier,
                                                                                                                                                 callbackPortNumber,
                                                                                                                                                 Guid.Empty,
                                                                                                                                                 EndpointHelper.TcpPortSharingEnabled,
                                                                                                                                                 EndpointHelper.TcpPortBandWidth,
                                                                                                                                                 ProxyEndpointHelper.UnregisterOnDisposeFinalize)
        {
        }

        /// <summary>
        /// Reuses an existing registration: RegisterClient sees the non-empty id and sends a
        /// re-register request carrying it. The callback identifier is null here, and the bandwidth
        /// 0 is written to the static EndpointHelper.TcpPortBandWidth by the main constructor.
        /// </summary>
        public DisplayServiceClient(Guid clientRegistrationId) : this(ProxyEndpointHelper.ServiceComputer,
                                                                      ProxyEndpointHelper.ServicePort,
                                                                      null,
                                                                      ProxyEndpointHelper.CallbackPort,
                                                                      clientRegistrationId,
                                                                      EndpointHelper.TcpPortSharingEnabled,
                                                                      0,
                                                                      ProxyEndpointHelper.UnregisterOnDisposeFinalize)
        {
        }

        /// <summary>
        /// Main constructor, and the order of its steps matters. The fields that Dispose reads,
        /// including the unregister flag, are set before RegisterClient. If registration throws,
        /// the catch can then call Dispose(true) to stop any callback host already started. A
        /// failing first ping does not fail construction, because CheckAlive catches its own
        /// exceptions and only sets IsServiceAlive to false.
        /// </summary>
        public DisplayServiceClient(string serviceComputerName, int servicePortNumber, string callbackIdentifier,
                                    int callbackPortNumber, Guid clientRegistrationId, bool portSharingEnabled,
                                    int portBandwidth, bool unregisterOnDisposeFinalize)
        {
            try
            {
                Logger.DoLog("DisplayServiceClient({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}) called", serviceComputerName,
                             servicePortNumber, callbackIdentifier, callbackPortNumber, clientRegistrationId, portSharingEnabled,
                             portBandwidth, unregisterOnDisposeFinalize);

                // Built once and readonly from here on. Every request, the ping and the
                // ServiceUnreachable and ServiceConnected handler arguments use this same endpoint
                // string.
                _currentDsEndpoint = ProxyEndpointHelper.GetEndpointString(serviceComputerName, servicePortNumber);
                _callbackIdentifier = callbackIdentifier;
                _callbackPort = callbackPortNumber;
                _clientRegistrationId = clientRegistrationId;
                _unregisterOnDispose = unregisterOnDisposeFinalize;

                // These properties are reached through the type name, so they are static. Each
                // constructed client overwrites them for the whole process, and the last
                // constructor to run sets the values.
                EndpointHelper.TcpPortSharingEnabled = portSharingEnabled;
                EndpointHelper.TcpPortBandWidth = portBandwidth;

                // Starts the callback host first and then registers. On a fresh registration it
                // also stores the id the service returned in _clientRegistrationId.
                var response = RegisterClient();
                // Kept for the object's lifetime and attached to the state-query and send
                // requests, so those requests carry the registration the service returned.
                _clientRegistration = response.ClientRegistration;

                // Runs one ping synchronously before the timer starts, so IsServiceAlive reflects
                // a real check by the time the constructor returns.
                StartCheckAliveTimer();
            }
            catch (Exception e)
            {
                // Cleans up whatever was set up before the failure. Dispose(bool) logs and
                // swallows its own errors, so the exception rethrown below is the original one.
                Dispose(true);
                Logger.DoLog(Logger.LogLevel.Error, "DisplayServiceClient constructor got exception: " + e);
                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient constructor leaving");
            }
        }

        /// <summary>
        /// Starts as true, so a first successful ping raises no ServiceConnected event. Only a
        /// success that follows a failed ping raises one.
        /// </summary>
        public bool IsServiceAlive { get; private set; } = true;
        public Guid ClientRegistrationId => _clientRegistrationId;
        /// <summary>
        /// Null until StartCallbackService has run. After that it holds the address the callback
        /// host reported, not necessarily the one built from identifier and port.
        /// </summary>
        public string CallbackAddress => _currentCallbackEndpoint;

        public string ServiceEndpoint => _currentDsEndpoint;
        public string ServiceComputerName
        {
            get
            {
                if (!string.IsNullOrEmpty(_currentDsEndpoint))
                {
                    try
                    {
                        var uri = new Uri(_currentDsEndpoint);
                        return uri.Host;
                    }
                    catch
                    {
                        // ignored
                    }
                }
                return "Unknown";
            }
        }
        private readonly string _callbackIdentifier;
        private readonly int _callbackPort;
        /// <summary>
        /// Holds the service's registration reply. If registration fails, the constructor throws,
        /// so a constructed instance has it set.
        /// </summary>
        private readonly ClientRegistration _clientRegistration;
        private readonly string _currentDsEndpoint;
        private readonly bool _unregisterOnDispose;
        /// <summary>
        /// Not readonly, because RegisterClient writes the id returned for a fresh registration.
        /// Guid.Empty means no id is known, and UnregisterClientInternal then sends nothing to the
        /// service.
        /// </summary>
        private Guid _clientRegistrationId;
        /// <summary>
        /// Filled through the out parameter of ThreadedCallbackHost.StartCallback. It is sent in
        /// registration and ping requests and is the key under which ClientManager holds this
        /// instance.
        /// </summary>
        private string _currentCallbackEndpoint;
        /// <summary>
        /// Only the public Dispose reads and sets this flag. The constructor's failure path and the
        /// finalizer call Dispose(bool) directly, bypassing it.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Replaced under _lockObjectFactory. GetChannel stores whatever
        /// ProxyEndpointHelper.GetChannelFactory returns, and ClearProxy sets it to null.
        /// </summary>
        private ChannelFactory<IDisplayService> _factory;

        /// <summary>
        ///   Get a list of all connected ViewerRegistrations.
        /// </summary>
        /// <returns></returns>
        [Pure]
        public List<ViewerRegistration> GetAllViewerRegistrations()
        {
            Logger.DoLog("DisplayServiceClient.GetAllViewerRegistrations() called");

            // Stays null if the call throws, and that null is what the finally block logs on the
            // way out.
            List<ViewerRegistration> retVal = null;
            try
            {
                // The operation takes no request, so DoReliableCall receives a parameterless
                // delegate bound to the channel just fetched.
                var ds = GetChannel();

                retVal = EndpointCache.DoReliableCall<List<ViewerRegistration>, IDisplayService>(
                    "DisplayServiceClient", _currentDsEndpoint, ds.GetAllViewers);
            }
            catch (FaultException<DisplayServiceFault> fault)
            {
                // The typed service fault is caught ahead of the general handler only to log it
                // with the class prefix. Both handlers rethrow the exception unchanged.
                Logger.DoLog("DisplayServiceClient.GetAllViewerRegistrations() got exception!", Logger.LogLevel.Error,
                             fault);
                throw;
            }
            catch (Exception e)
            {
                Logger.DoLog("GetAllViewerRegistrations() got exception!", Logger.LogLevel.Error, e);
                throw;
            }
            finally
            {
                // Runs on both the normal and the rethrow path, so each call leaves a "finished"
                // log entry whether or not it succeeded.
                Logger.DoLog("DisplayServiceClient.GetAllViewerRegistrations() finished, returning {0}", retVal.Log());
            }

            return retVal;
        }


        /// <summary>
        ///   Revoke a message.
        /// </summary>
        /// <param name="messageGUID">The message GUID.</param>
        /// <returns><c>true</c>, if revocation succeeded</returns>
        public bool RevokeMessage(string messageGUID)
        {
            // Sends the GUID text without checking it, so an empty or malformed value reaches the
            // service as is. The returned bool is the service's Revoked flag.
            Logger.DoLog("DisplayServiceClient.RevokeMessage({0}) called", messageGUID);

            var retVal = false;
            try
            {
                var request = new RevokeMessageRequest { MessageGUID = messageGUID };
                var ds = GetChannel();
                var response =
                    EndpointCache.DoReliableCall<RevokeMessageResponse, IDisplayService, RevokeMessageRequest>(
                        "DisplayServiceClient", _currentDsEndpoint,
                        ds.RevokeMessage, request);

                // False is also the value logged by the finally block when the call throws before
                // this assignment.
                retVal = response.Revoked;
            }
            catch (Exception e)
            {
                Logger.DoLog(Logger.LogLevel.Error, "DisplayServiceClient.RevokeMessage({0}) got exception: {1}",
                             messageGUID, e);
                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.RevokeMessage() finished, returning {0}", retVal);
            }
            return retVal;
        }



        public event ServiceUnreachableEvent ServiceUnreachable;
        public event ServiceConnectedEvent ServiceConnected;
        public event ConfirmationReceivedEvent ConfirmationReceived;

        /// <summary>
        ///   Get a list of states for all currently known messages.
        /// </summary>
        [Pure]
        public List<MessageState> GetMessagesStates()
        {
            // Uses the same request type as the single-message GetMessageStates, but without a
            // MessageGuid, so the request is not narrowed to one message.
            Logger.DoLog("DisplayServiceClient.GetMessagesStates() called");

            List<MessageState> retVal = null;
            try
            {
                // Only the stored registration is set. Leaving MessageGuid unset is what separates
                // this call from the single-message overload.
                var request = new GetMessageStatesRequest {ClientRegistration = _clientRegistration};
                var ds = GetChannel();
                var response =
                    EndpointCache.DoReliableCall<GetMessageStatesResponse, IDisplayService, GetMessageStatesRequest>(
                        "DisplayServiceClient", _currentDsEndpoint,
                        ds.GetMessageStates, request);
                // Returned as received from the response, with no copy and no null check.
                retVal = response.MessageStates;
            }
            catch (Exception e)
            {
                Logger.DoLog("GetMessagesStates() got exception!", Logger.LogLevel.Error, e);
                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.GetMessagesStates() finished, returning {0}", retVal);
            }

            return retVal;
        }

        /// <summary>
        ///   Get a list of states for a certain message.
        /// </summary>
        [Pure]
        public MessageState GetMessageStates([JetBrains.Annotations.NotNull] string messageGuid)
        {
            // Asks for the states of one message and unwraps the single-element reply. The caller
            // gets null when the reply does not hold exactly one state.
            Logger.DoLog("DisplayServiceClient.GetMessageStates({0}) called", messageGuid);

            MessageState retVal = null;
            try
            {
                // Same request as GetMessagesStates, narrowed by MessageGuid and still carrying
                // the stored registration.
                var request = new GetMessageStatesRequest
                              {
                                  ClientRegistration = _clientRegistration,
                                  MessageGuid = messageGuid
                              };
                var ds = GetChannel();
                var response =
                    EndpointCache.DoReliableCall<GetMessageStatesResponse, IDisplayService, GetMessageStatesRequest>(
                        "DisplayServiceClient", _currentDsEndpoint,
                        ds.GetMessageStates, request);
                // Returns a state only when the reply holds exactly one. A null list, an empty
                // list or a list of two entries all give null; with two entries the caller does
                // not get the first one.
                if (response.MessageStates != null && response.MessageStates.Count == 1)
                {
                    retVal = response.MessageStates[0];
                }
            }
            catch (Exception e)
            {
                Logger.DoLog(Logger.LogLevel.Error, "GetMessagesStates({0}) got exception: {1}", messageGuid, e);
                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.GetMessagesStates() finished., returning {0}", retVal);
            }

            return retVal;
        }

        /// <summary>
        ///   Unregister this instance of the DisplayServiceClient from the DisplayService:
        /// </summary>
        ///
        /// <remarks>
        ///   1. No messages will be received anymore
        ///   2. Sending messages is no longer possible
        /// </remarks>
        public void UnregisterClient()
        {
            // Public wrapper that adds logging around UnregisterClientInternal. After it returns
            // or throws, the callback host is stopped either way.
            Logger.DoLog("DisplayServiceClient.UnregisterClient() called");

            try
            {
                Logger.DoLog("UnregisterClient() called on " + this);
                // The id is not cleared afterwards, so a later Dispose with unregistering on sends
                // the unregister request again.
                UnregisterClientInternal();
            }
            catch (FaultException<DisplayServiceFault> fault)
            {
                // Service faults and other exceptions are logged separately and rethrown
                // unchanged.
                Logger.DoLog("DisplayServiceClient.UnregisterClient() got exception!", Logger.LogLevel.Error, fault);
                throw;
            }
            catch (Exception e)
            {
                Logger.DoLog("UnregisterClient() got exception!", Logger.LogLevel.Error, e);
                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.UnregisterClient() finished.");
            }
        }

        [Pure]
        public override string ToString()
        {
            // Any formatting error is swallowed, so the result is whatever had been appended by
            // then, possibly an empty string. UnregisterClient puts this text into its log line.
            var stringBuilder = new StringBuilder();

            try
            {
                stringBuilder.AppendFormatSafe("Client Name: {0}, ", _callbackIdentifier);
                stringBuilder.AppendFormatSafe("Client Id: {0}, ",
                                               _clientRegistrationId);
                stringBuilder.AppendFormatSafe("Callback Endpoint: {0}, ", _currentCallbackEndpoint);
            }
            catch
            {
                // ignored
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Shared validation for all send methods. It throws ArgumentException on the first broken
        /// rule and returns nothing otherwise.
        /// </summary>
        private void CheckMessage(string messageText, AcknowledgementType acknowledgementType, int priority,
                                  SeverityLevel severityLevel, ICollection<Answer> answers)
        {
            // Null and empty text are both rejected.
            if (string.IsNullOrEmpty(messageText))
            {
                throw new ArgumentException("Please specify a message text!", nameof(messageText));
            }

            // Only these three acknowledgement values pass. Any other value, including an integer
            // cast to the enum that has no named member, is rejected.
            if (acknowledgementType != AcknowledgementType.OkNotAcknowledge &&
                acknowledgementType != AcknowledgementType.OkAcknowledge
                && acknowledgementType != AcknowledgementType.YesNo)
            {
                throw new ArgumentException("Please specify a valid AcknowledgementType!", nameof(acknowledgementType));
            }

            // Inclusive range: 0 and 100 pass, while -1 and 101 throw. UpdateMessageEx checks
            // priorities with its own separate rule.
            if (priority < 0 || priority > 100)
            {
                throw new ArgumentException("Please specify a priority value between 0 and 100!", nameof(priority));
            }

            // Four severities pass. SeverityLevel.NoSet, which the UpdateMessage overloads pass
            // when no severity is given, is rejected for a new message.
            if (severityLevel != SeverityLevel.Hint && severityLevel != SeverityLevel.Information &&
                severityLevel != SeverityLevel.Warning
                && severityLevel != SeverityLevel.Error)
            {
                throw new ArgumentException("Please specify a valid SeverityLevel!", nameof(severityLevel));
            }

            // A null answer list skips all answer checks, so the message is sent without answers.
            if (answers != null)
            {
                // Counts answers that have sub-answers, because the rule is all or none. With
                // three answers of which one has sub-answers the count is 1, neither 0 nor 3, so
                // the call throws. A count of 0 or 3 passes.
                var nCountSubAnswers = 0;
                foreach (var oAnswer in answers)
                {
                    if (string.IsNullOrEmpty(oAnswer.AnswerText))
                    {
                        // The parameter name is given as a literal, since the empty value is a
                        // property of a list element rather than a method parameter.
                        throw new ArgumentException("Please specify an answer text!", "AnswerText");
                    }

                    if (oAnswer.SubAnswersNew.Count > 0)
                    {
                        nCountSubAnswers++;
                    }
                }

                if (nCountSubAnswers != 0 && nCountSubAnswers != answers.Count)
                {
                    throw new ArgumentException("Please specify sub-answers for all given answers!", "SubAnswers");
                }
            }
        }

        /// <summary>
        /// Called by UnregisterClient and by Dispose when unregistering is on. The callback host is
        /// stopped whether or not the service call succeeds.
        /// </summary>
        private void UnregisterClientInternal()
        {
            try
            {
                // Guid.Empty here means no id is known, for example when a fresh registration
                // failed before the service replied. In that case only the callback host is
                // stopped.
                if (_clientRegistrationId != Guid.Empty)
                {
                    // The registration id travels to the service as its string form.
                    var oUnregistrationRequest = new ClientUnregistrationRequest(_clientRegistrationId.ToString());

                    var ds = GetChannel();
                    var response =
                        EndpointCache.DoReliableCall<ClientUnregistrationResponse, IDisplayService, ClientUnregistrationRequest>(
                            "DisplayServiceClient", _currentDsEndpoint,
                            ds.UnregisterClient, oUnregistrationRequest);

                    Logger.DoLog("DisplayServiceClient.UnregisterClientInternal() returned " +
                                 response.Unregistered.ToString());
                }
            }
            finally
            {
                // Runs whether or not the unregister call succeeded, so a failed call still stops
                // the callback host before the exception goes on.
                StopCallbackService();
            }
        }

        /// <summary>
        /// Runs from the constructor. It needs a running callback host, because both request
        /// variants carry the host's reported address to the service.
        /// </summary>
        private ClientRegistrationResponse RegisterClient()
        {
            // start callback service first, so that we have its address to pass to the service.
            StartCallbackService();

            ClientRegistrationResponse clientRegistrationResponse;
            // The channel is fetched after StartCallbackService, so _currentCallbackEndpoint is
            // already filled when the request below is built.
            var ds = GetChannel();
            // A non-empty id at this point comes from the constructor's clientRegistrationId. The
            // re-register request carries it, and the id is left unchanged afterwards.
            if (_clientRegistrationId != Guid.Empty)
            {
                // we are a re-register call.

                var clientRegistrationRequest =
                    new ClientRegistrationRequest(_callbackIdentifier, _clientRegistrationId, _currentCallbackEndpoint);

                clientRegistrationResponse =
                    EndpointCache.DoReliableCall<ClientRegistrationResponse, IDisplayService, ClientRegistrationRequest>(
                        "DisplayServiceClient", _currentDsEndpoint,
                        ds.RegisterClient, clientRegistrationRequest);
                Logger.DoLog("DisplayServiceClient.RegisterClient(): updated existing registration: {0}, {1}, {2}",
                             _callbackIdentifier, _clientRegistrationId, _currentCallbackEndpoint);
                
                }
            else
            {
                // we are a fresh, new client.
                var clientRegistrationRequest = new ClientRegistrationRequest(_callbackIdentifier,
                                                                              _currentCallbackEndpoint);

                clientRegistrationResponse =
                    EndpointCache.DoReliableCall<ClientRegistrationResponse, IDisplayService, ClientRegistrationRequest>(
                        "DisplayServiceClient", _currentDsEndpoint,
                        ds.RegisterClient, clientRegistrationRequest);
                // new Guid throws if ClientGUID is null or not valid GUID text. This runs inside
                // the constructor's try, so such a failure disposes the client and the exception
                // is rethrown.
                _clientRegistrationId = new Guid(clientRegistrationResponse.ClientRegistration.ClientGUID);

                Logger.DoLog("DisplayServiceClient.RegisterClient(): created new registration: {0}, {1}, {2}",
                             _callbackIdentifier, _clientRegistrationId, _currentCallbackEndpoint);
            }

            return clientRegistrationResponse;
        }

        private void StartCallbackService()
        {
            // Does nothing if a host is already running, so a second call keeps the first host and
            // its address.
            if (_callbackThreadId == -1)
            {
                // This is only the requested address. The host reports the address it actually
                // uses through the out parameter, and that value is what gets registered and sent
                // to the service.
                var strEndpoint = ProxyEndpointHelper.GetCallbackEndpointString(_callbackIdentifier, _callbackPort);

                _callbackThreadId = ThreadedCallbackHost.StartCallback(strEndpoint, "",
                                                                       typeof (DisplayServiceCallback),
                                                                       typeof (IDisplayServiceCallback), false,
                                                                       out _currentCallbackEndpoint);

                // Maps the callback address to this instance. StopCallbackService removes the same
                // key, so both calls depend on the same _currentCallbackEndpoint value.
                ClientManager.AddClientReceiverInstance(_currentCallbackEndpoint, this);

                Logger.DoLog("DisplayServiceClient.StartCallbackService(): started callback service.");
            }
        }

        private void StopCallbackService()
        {
            if (_callbackThreadId != -1)
            {
                // Passes a two-second limit to StopCallback for shutting the host down.
                ThreadedCallbackHost.StopCallback(_callbackThreadId, TimeSpan.FromSeconds(2));
                // Reset right after stopping, so a repeated call does nothing, even if the
                // ClientManager removal below throws.
                _callbackThreadId = -1;

                // The address is left in _currentCallbackEndpoint after removal, so ToString and
                // CallbackAddress still show the last value.
                ClientManager.RemoveClientReceiverInstance(_currentCallbackEndpoint);

                Logger.DoLog("DisplayServiceClient.StopCallbackService(): stopped callback service.");
            }
        }

        /// <summary>
        /// forPing selects the EndpointCache overload that also takes a 30-second TimeSpan. Every
        /// other caller uses the overload without it.
        /// </summary>
        private IDisplayService GetChannel(bool forPing = false)
        {
            lock (_lockObjectFactory)
            {
                // Called on every request. The current factory, or null after ClearProxy, is
                // passed in and the returned factory is kept, and all of this happens under the
                // lock.
                _factory = ProxyEndpointHelper.GetChannelFactory(_factory, _currentDsEndpoint);
                if (forPing)
                {
                    return EndpointCache.GetChannel("DisplayServiceClient", _factory, TimeSpan.FromSeconds(30),
                                                    Logger.LogLevel.Debug);
                }

                return EndpointCache.GetChannel("DisplayServiceClient", _factory, Logger.LogLevel.Debug);
            }
        }

        /// <summary>
        /// Accepts any text the Guid string constructor parses, with or without braces or hyphens.
        /// Null, empty and text such as "abc" give false, and the parsed value is discarded.
        /// </summary>
        private bool CheckGuid(string strGuid)
        {
            if (!string.IsNullOrEmpty(strGuid))
            {
                try
                {
                    var dummy = new Guid(strGuid);
                    return true;
                }
                catch
                {
                }
            }

            return false;
        }

        #region "Send Messages"


        /// <summary>
        /// The shorter list overloads pass null answers, -1 as default answer index and false as
        /// description flag to the full list overload.
        /// </summary>
        public SendMessageResponse SendMessageExplicit(List<ViewerRegistration> viewerRegistrations,
                                                       string messageText, string extendedDescription,
                                                       AcknowledgementType acknowledgementType,
                                                       bool callbackRequest, int priority,
                                                       SeverityLevel severityLevel)
        {
            return SendMessageExplicit(viewerRegistrations, messageText, extendedDescription,
                                       acknowledgementType, callbackRequest, priority,
                                       severityLevel, null, -1, false);
        }


        /// <summary>
        /// Adds answers and keeps -1 and false for the remaining arguments.
        /// </summary>
        public SendMessageResponse SendMessageExplicit(List<ViewerRegistration> viewerRegistrations,
                                                       string messageText, string extendedDescription,
                                                       AcknowledgementType acknowledgementType,
                                                       bool callbackRequest, int priority,
                                                       SeverityLevel severityLevel, List<Answer> answers)
        {
            return SendMessageExplicit(viewerRegistrations, messageText, extendedDescription,
                                       acknowledgementType, callbackRequest, priority,
                                       severityLevel, answers, -1, false);
        }

        /// <summary>
        /// Adds the default answer index and passes false for the extended-description flag.
        /// </summary>
        public SendMessageResponse SendMessageExplicit(List<ViewerRegistration> viewerRegistrations,
                                                       string messageText, string extendedDescription,
                                                       AcknowledgementType acknowledgementType,
                                                       bool callbackRequest, int priority,
                                                       SeverityLevel severityLevel, List<Answer> answers,
                                                       int defaultAnswerIndex)
        {
            return SendMessageExplicit(viewerRegistrations, messageText, extendedDescription,
                                       acknowledgementType, callbackRequest, priority,
                                       severityLevel, answers, defaultAnswerIndex, false);
        }

        public SendMessageResponse SendMessageExplicit(List<ViewerRegistration> viewerRegistrations,
                                                       string messageText, string extendedDescription,
                                                       AcknowledgementType acknowledgementType,
                                                       bool callbackRequest, int priority,
                                                       SeverityLevel severityLevel, List<Answer> answers,
                                                       int defaultAnswerIndex, bool extendedDescriptionDefault)
        {
            // Full list overload. The argument checks run before the try, so a rejected argument
            // throws without the error log and without the "finished" log from the finally block.
            Logger.DoLog(
                "DisplayServiceClient.SendMessageExplicit({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}) called",
                viewerRegistrations.Log(), messageText, extendedDescription, acknowledgementType, callbackRequest,
                priority, severityLevel, answers.Log(), defaultAnswerIndex,
                extendedDescriptionDefault);

            // Check the parameters
            if (viewerRegistrations == null || (viewerRegistrations != null && viewerRegistrations.Count == 0))
            {
                // A plain Exception rather than ArgumentException, thrown for both a null and an
                // empty list.
                throw new Exception("Please specify at least one ViewerRegistration");
            }

            // Text, acknowledgement, priority, severity and answers are checked only after the
            // viewer list has passed.
            CheckMessage(messageText, acknowledgementType, priority, severityLevel, answers);

            SendMessageResponse retVal = null;
            try
            {
                // ViewerIdentification.ViewerRegistrations selects addressing by the given viewer
                // list. The object initializer then attaches the stored registration.
                var request = new SendMessageRequest(ViewerIdentification.ViewerRegistrations,
                                                     viewerRegistrations,
                                                     messageText,
                                                     extendedDescription, acknowledgementType,
                                                     callbackRequest,
                                                     priority,
                                                     severityLevel,
                                                     answers,
                                                     defaultAnswerIndex,
                                                     extendedDescriptionDefault)
                                      {ClientRegistration = _clientRegistration};

                var ds = GetChannel();
                // The response is returned exactly as the service sent it; no field of it is
                // checked here.
                retVal = EndpointCache.DoReliableCall<SendMessageResponse, IDisplayService, SendMessageRequest>(
                    "DisplayServiceClient", _currentDsEndpoint,
                    ds.SendMessage, request);
            }
            catch (Exception e)
            {
                Logger.DoLog(
                    Logger.LogLevel.Error,
                    "DisplayServiceClient.SendMessageExplicit({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}) got exception: {10}",
                    viewerRegistrations.Log(), messageText, extendedDescription,
                    acknowledgementType, callbackRequest,
                    priority, severityLevel, answers.Log(), defaultAnswerIndex,
                    extendedDescriptionDefault, e);
                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.SendMessageExplicit() finished, retuning {0}", retVal);
            }
            return retVal;
        }

        /// <summary>
        /// The single-viewer short overloads default answers, index and flag the same way as the
        /// list overloads.
        /// </summary>
        public SendMessageResponse SendMessageExplicit(ViewerRegistration viewerRegistration, string messageText,
                                                       string extendedDescription,
                                                       AcknowledgementType acknowledgementType,
                                                       bool callbackRequest, int priority,
                                                       SeverityLevel severityLevel)
        {
            return SendMessageExplicit(viewerRegistration, messageText, extendedDescription,
                                       acknowledgementType, callbackRequest, priority,
                                       severityLevel, null, -1, false);
        }

        public SendMessageResponse SendMessageExplicit(ViewerRegistration viewerRegistration, string messageText,
                                                       string extendedDescription,
                                                       AcknowledgementType acknowledgementType,
                                                       bool callbackRequest, int priority,
                                                       SeverityLevel severityLevel, List<Answer> answers)
        {
            return SendMessageExplicit(viewerRegistration, messageText, extendedDescription,
                                       acknowledgementType, callbackRequest, priority,
                                       severityLevel, answers, -1, false);
        }

        public SendMessageResponse SendMessageExplicit(ViewerRegistration viewerRegistration, string messageText,
                                                       string extendedDescription,
                                                       AcknowledgementType acknowledgementType,
                                                       bool callbackRequest, int priority,
                                                       SeverityLevel severityLevel, List<Answer> answers,
                                                       int defaultAnswerIndex, bool extendedDescriptionDefault)
        {
            // Same flow as the list version. The only difference is that the one registration is
            // null-checked and then wrapped in a one-element list.
            Logger.DoLog(
                "DisplayServiceClient.SendMessageExplicit({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}) called",
                viewerRegistration, messageText, extendedDescription, acknowledgementType, callbackRequest, priority,
                severityLevel, answers.Log(), defaultAnswerIndex, extendedDescriptionDefault);

            // Check the parameters
            if (viewerRegistration == null)
            {
                throw new Exception("Please specify a ViewerRegistration");
            }

            CheckMessage(messageText, acknowledgementType, priority, severityLevel, answers);

            SendMessageResponse retVal = null;
            try
            {
                // The list is created here, so later changes to a caller's list cannot affect this
                // request.
                var request = new SendMessageRequest(ViewerIdentification.ViewerRegistrations,
                                                     new List<ViewerRegistration> {viewerRegistration},
                                                     messageText,
                                                     extendedDescription,
                                                     acknowledgementType,
                                                     callbackRequest,
                                                     priority,
                                                     severityLevel,
                                                     answers,
                                                     defaultAnswerIndex,
                                                     extendedDescriptionDefault) {ClientRegistration = _clientRegistration};

                var ds = GetChannel();
                retVal = EndpointCache.DoReliableCall<SendMessageResponse, IDisplayService, SendMessageRequest>(
                    "DisplayServiceClient", _currentDsEndpoint,
                    ds.SendMessage, request);
            }
            catch (Exception e)
            {
                Logger.DoLog(
                    Logger.LogLevel.Error,
                    "DisplayServiceClient.SendMessageExplicit({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}) got exception: {10}",
                    viewerRegistration, messageText, extendedDescription, acknowledgementType,
                    callbackRequest, priority, severityLevel,
                    answers.Log(), defaultAnswerIndex,
                    extendedDescriptionDefault, e);

                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.SendMessageExplicit() finished, retuning {0}", retVal);
            }
            return retVal;
        }


        /// <summary>
        /// Station-path short overloads fill the missing trailing arguments with null answers, a
        /// null siplaceProDbId, -1 and false.
        /// </summary>
        public SendMessageResponse SendMessageByStationPath(string stationPath, string messageText,
                                                            string extendedDescription,
                                                            AcknowledgementType acknowledgementType,
                                                            bool callbackRequest, int priority,
                                                            SeverityLevel severityLevel)
        {
            return SendMessageByStationPath(stationPath, messageText, extendedDescription,
                                            acknowledgementType, callbackRequest, priority,
                                            severityLevel, null, null, -1, false);
        }

        public SendMessageResponse SendMessageByStationPath(string stationPath, string messageText,
                                                            string extendedDescription,
                                                            AcknowledgementType acknowledgementType,
                                                            bool callbackRequest, int priority,
                                                            SeverityLevel severityLevel, List<Answer> answers)
        {
            return SendMessageByStationPath(stationPath, messageText, extendedDescription,
                                            acknowledgementType, callbackRequest, priority,
                                            severityLevel, answers, null, -1, false);
        }

        /// <summary>
        /// Adds siplaceProDbId and keeps -1 and false for the index and the description flag.
        /// </summary>
        public SendMessageResponse SendMessageByStationPath(string stationPath, string messageText,
                                                            string extendedDescription,
                                                            AcknowledgementType acknowledgementType,
                                                            bool callbackRequest, int priority,
                                                            SeverityLevel severityLevel, List<Answer> answers,
                                                            string siplaceProDbId)
        {
            return SendMessageByStationPath(stationPath, messageText, extendedDescription,
                                            acknowledgementType, callbackRequest, priority,
                                            severityLevel, answers, siplaceProDbId, -1, false);
        }

        public SendMessageResponse SendMessageByStationPath(string stationPath, string messageText,
                                                            string extendedDescription,
                                                            AcknowledgementType acknowledgementType,
                                                            bool callbackRequest, int priority,
                                                            SeverityLevel severityLevel, List<Answer> answers,
                                                            string siplaceProDbId, int defaultAnswerIndex,
                                                            bool extendedDescriptionDefault)
        {
            // Addresses a station by its path instead of by viewer registrations. Null and empty
            // paths are rejected before CheckMessage runs.
            Logger.DoLog(
                "DisplayServiceClient.SendMessageByStationPath({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}) called",
                stationPath, messageText, extendedDescription, acknowledgementType, callbackRequest, priority,
                severityLevel, answers.Log(), defaultAnswerIndex, extendedDescriptionDefault);

            // Check the parameters first
            if (string.IsNullOrEmpty(stationPath))
            {
                throw new Exception("Please specify a station path!");
            }

            CheckMessage(messageText, acknowledgementType, priority, severityLevel, answers);

            SendMessageResponse retVal = null;
            try
            {
                // No viewer list is passed, and stationPath is the target. The line-control flag
                // is false and the station type is 0.
                var request
                    = new SendMessageRequest(ViewerIdentification.StationPath,
                                             null,
                                             stationPath,
                                             messageText,
                                             extendedDescription,
                                             acknowledgementType,
                                             callbackRequest,
                                             priority,
                                             severityLevel,
                                             answers,
                                             siplaceProDbId,
                                             defaultAnswerIndex,
                                             extendedDescriptionDefault,
                                             false,
                                             0) {ClientRegistration = _clientRegistration};

                var ds = GetChannel();
                retVal = EndpointCache.DoReliableCall<SendMessageResponse, IDisplayService, SendMessageRequest>(
                    "DisplayServiceClient", _currentDsEndpoint,
                    ds.SendMessage, request);
            }
            catch (Exception e)
            {
                Logger.DoLog(
                    Logger.LogLevel.Error,
                    "SendMessageByStationPath({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}) got Exception: {10},",
                    stationPath, messageText, extendedDescription, acknowledgementType,
                    callbackRequest, priority,
                    severityLevel, answers.Log(), defaultAnswerIndex, extendedDescriptionDefault, e);
                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.SendMessageByStationPath() finished, returning {0}", retVal);
            }
            return retVal;
        }

        public SendMessageResponse SendMessageByStationPath(string stationPath, int stationType,
                                                            string messageText,
                                                            string extendedDescription,
                                                            AcknowledgementType acknowledgementType,
                                                            bool callbackRequest, int priority,
                                                            SeverityLevel severityLevel, List<Answer> answers,
                                                            string siplaceProDbId, int defaultAnswerIndex,
                                                            bool extendedDescriptionDefault)
        {
            // Same flow as the previous overload, except that stationType is sent in the request
            // instead of 0.
            Logger.DoLog(
                "DisplayServiceClient.SendMessageByStationPath({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}) called",
                stationPath, stationType, messageText, extendedDescription, acknowledgementType, callbackRequest,
                priority,
                severityLevel, answers.Log(), defaultAnswerIndex, extendedDescriptionDefault);

            // Check the parameters first
            if (string.IsNullOrEmpty(stationPath))
            {
                throw new Exception("Please specify a station path!");
            }

            CheckMessage(messageText, acknowledgementType, priority, severityLevel, answers);

            SendMessageResponse retVal = null;
            try
            {
                // stationType goes into the last constructor argument, where the other
                // station-path overload passes 0.
                var request
                    = new SendMessageRequest(ViewerIdentification.StationPath,
                                             null,
                                             stationPath,
                                             messageText,
                                             extendedDescription,
                                             acknowledgementType,
                                             callbackRequest,
                                             priority,
                                             severityLevel,
                                             answers,
                                             siplaceProDbId,
                                             defaultAnswerIndex,
                                             extendedDescriptionDefault,
                                             false,
                                             stationType) {ClientRegistration = _clientRegistration};

                var ds = GetChannel();
                retVal = EndpointCache.DoReliableCall<SendMessageResponse, IDisplayService, SendMessageRequest>(
                    "DisplayServiceClient", _currentDsEndpoint,
                    ds.SendMessage, request);
            }
            catch (Exception e)
            {
                Logger.DoLog(
                    Logger.LogLevel.Error,
                    "SendMessageByStationPath({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}) got Exception: {10},",
                    stationPath, messageText, extendedDescription, acknowledgementType,
                    callbackRequest, priority,
                    severityLevel, answers.Log(), defaultAnswerIndex, extendedDescriptionDefault, e);
                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.SendMessageByStationPath() finished, returning {0}", retVal);
            }
            return retVal;
        }


        /// <summary>
        /// First-station short overloads default answers and siplaceProDbId to null, the index to
        /// -1 and both flags to false.
        /// </summary>
        public SendMessageResponse SendMessageByLinePathFirstStation(string linePath, string messageText,
                                                                     string extendedDescription,
                                                                     AcknowledgementType acknowledgementType,
                                                                     bool callbackRequest, int priority,
                                                                     SeverityLevel severityLevel)
        {
            return SendMessageByLinePathFirstStation(linePath, messageText, extendedDescription,
                                                     acknowledgementType, callbackRequest, priority,
                                                     severityLevel, null, null, -1, false, false);
        }

        public SendMessageResponse SendMessageByLinePathFirstStation(string linePath, string messageText,
                                                                     string extendedDescription,
                                                                     AcknowledgementType acknowledgementType,
                                                                     bool callbackRequest, int priority,
                                                                     SeverityLevel severityLevel,
                                                                     List<Answer> answers)
        {
            return SendMessageByLinePathFirstStation(linePath, messageText, extendedDescription,
                                                     acknowledgementType, callbackRequest, priority,
                                                     severityLevel, answers, null, -1, false, false);
        }

        public SendMessageResponse SendMessageByLinePathFirstStation(string linePath, string messageText,
                                                                     string extendedDescription,
                                                                     AcknowledgementType acknowledgementType,
                                                                     bool callbackRequest, int priority,
                                                                     SeverityLevel severityLevel,
                                                                     List<Answer> answers, string siplaceProDbId)
        {
            return SendMessageByLinePathFirstStation(linePath, messageText, extendedDescription,
                                                     acknowledgementType, callbackRequest, priority,
                                                     severityLevel, answers, siplaceProDbId, -1, false, false);
        }

        /// <summary>
        /// Takes everything except the line-control flag, which it passes as false.
        /// </summary>
        public SendMessageResponse SendMessageByLinePathFirstStation(string linePath, string messageText,
                                                                     string extendedDescription,
                                                                     AcknowledgementType acknowledgementType,
                                                                     bool callbackRequest, int priority,
                                                                     SeverityLevel severityLevel,
                                                                     List<Answer> answers, string siplaceProDbId,
                                                                     int defaultAnswerIndex,
                                                                     bool extendedDescriptionDefault)
        {
            return SendMessageByLinePathFirstStation(linePath, messageText, extendedDescription,
                                                     acknowledgementType, callbackRequest, priority,
                                                     severityLevel, answers, siplaceProDbId, defaultAnswerIndex,
                                                     extendedDescriptionDefault, false);
        }

        public SendMessageResponse SendMessageByLinePathFirstStation(string linePath, string messageText,
                                                                     string extendedDescription,
                                                                     AcknowledgementType acknowledgementType,
                                                                     bool callbackRequest, int priority,
                                                                     SeverityLevel severityLevel,
                                                                     List<Answer> answers, string siplaceProDbId,
                                                                     int defaultAnswerIndex,
                                                                     bool extendedDescriptionDefault,
                                                                     bool sendToLineControlViewerAsWell)
        {
            // Full first-station overload; the caller's sendToLineControlViewerAsWell is forwarded
            // unchanged.
            Logger.DoLog(
                "DisplayServiceClient.SendMessageByLinePathFirstStation({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}) called",
                linePath, messageText, extendedDescription, acknowledgementType, callbackRequest, priority,
                severityLevel, answers.Log(), defaultAnswerIndex, extendedDescriptionDefault,
                sendToLineControlViewerAsWell);

            // Check the parameters first
            if (string.IsNullOrEmpty(linePath))
            {
                throw new Exception("Please specify a line path!");
            }

            CheckMessage(messageText, acknowledgementType, priority, severityLevel, answers);

            SendMessageResponse retVal = null;
            try
            {
                // ViewerIdentification.LinePathFirstStation with the line path as target. The
                // station type is fixed at 0.
                var request = new SendMessageRequest(ViewerIdentification.LinePathFirstStation,
                                                     null,
                                                     linePath,
                                                     messageText,
                                                     extendedDescription, acknowledgementType,
                                                     callbackRequest,
                                                     priority,
                                                     severityLevel,
                                                     answers,
                                                     siplaceProDbId,
                                                     defaultAnswerIndex,
                                                     extendedDescriptionDefault,
                                                     sendToLineControlViewerAsWell,
                                                     0) {ClientRegistration = _clientRegistration};

                var ds = GetChannel();
                retVal = EndpointCache.DoReliableCall<SendMessageResponse, IDisplayService, SendMessageRequest>(
                    "DisplayServiceClient", _currentDsEndpoint,
                    ds.SendMessage, request);
            }
            catch (Exception e)
            {
                Logger.DoLog(
                    Logger.LogLevel.Error,
                    "DisplayServiceClient.SendMessageByLinePathFirstStation({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}) got Exception: {11}",
                    linePath, messageText, extendedDescription, acknowledgementType,
                    callbackRequest, priority,
                    severityLevel, answers.Log(),
                    defaultAnswerIndex, extendedDescriptionDefault, sendToLineControlViewerAsWell, e);
                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.SendMessageByLinePathFirstStation() finished, returning {0}", retVal);
            }
            return retVal;
        }


        /// <summary>
        /// All-stations short overloads use the same defaults as the first-station ones: null,
        /// null, -1, false and false.
        /// </summary>
        public SendMessageResponse SendMessageByLinePathAllStations(string linePath, string messageText,
                                                                    string extendedDescription,
                                                                    AcknowledgementType acknowledgementType,
                                                                    bool callbackRequest, int priority,
                                                                    SeverityLevel severityLevel)
        {
            return SendMessageByLinePathAllStations(linePath, messageText, extendedDescription,
                                                    acknowledgementType, callbackRequest, priority,
                                                    severityLevel, null, null, -1, false, false);
        }


        public SendMessageResponse SendMessageByLinePathAllStations(string linePath, string messageText,
                                                                    string extendedDescription,
                                                                    AcknowledgementType acknowledgementType,
                                                                    bool callbackRequest, int priority,
                                                                    SeverityLevel severityLevel,
                                                                    List<Answer> answers)
        {
            return SendMessageByLinePathAllStations(linePath, messageText, extendedDescription,
                                                    acknowledgementType, callbackRequest, priority,
                                                    severityLevel, answers, null, -1, false, false);
        }

        public SendMessageResponse SendMessageByLinePathAllStations(string linePath, string messageText,
                                                                    string extendedDescription,
                                                                    AcknowledgementType acknowledgementType,
                                                                    bool callbackRequest, int priority,
                                                                    SeverityLevel severityLevel,
                                                                    List<Answer> answers, string siplaceProDbId)
        {
            return SendMessageByLinePathAllStations(linePath, messageText, extendedDescription,
                                                    acknowledgementType, callbackRequest, priority,
                                                    severityLevel, answers, siplaceProDbId, -1, false, false);
        }

        /// <summary>
        /// Takes everything except the line-control flag, which it passes as false.
        /// </summary>
        public SendMessageResponse SendMessageByLinePathAllStations(string linePath, string messageText,
                                                                    string extendedDescription,
                                                                    AcknowledgementType acknowledgementType,
                                                                    bool callbackRequest, int priority,
                                                                    SeverityLevel severityLevel,
                                                                    List<Answer> answers, string siplaceProDbId,
                                                                    int defaultAnswerIndex,
                                                                    bool extendedDescriptionDefault)
        {
            return SendMessageByLinePathAllStations(linePath, messageText, extendedDescription,
                                                    acknowledgementType, callbackRequest, priority,
                                                    severityLevel, answers, siplaceProDbId, defaultAnswerIndex,
                                                    extendedDescriptionDefault, false);
        }

        public SendMessageResponse SendMessageByLinePathAllStations(string linePath, string messageText,
                                                                    string extendedDescription,
                                                                    AcknowledgementType acknowledgementType,
                                                                    bool callbackRequest, int priority,
                                                                    SeverityLevel severityLevel,
                                                                    List<Answer> answers, string siplaceProDbId,
                                                                    int defaultAnswerIndex,
                                                                    bool extendedDescriptionDefault,
                                                                    bool sendToLineControlViewerAsWell)
        {
            // Full all-stations overload. It differs from the first-station one only in the
            // ViewerIdentification value put into the request.
            Logger.DoLog(
                "DisplayServiceClient.SendMessageByLinePathAllStations({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}) called",
                linePath, messageText, extendedDescription, acknowledgementType, callbackRequest, priority,
                severityLevel, answers.Log(), defaultAnswerIndex, extendedDescriptionDefault,
                sendToLineControlViewerAsWell);

            // Check the parameters first
            if (string.IsNullOrEmpty(linePath))
            {
                throw new Exception("Please specify a line path!");
            }

            CheckMessage(messageText, acknowledgementType, priority, severityLevel, answers);


            SendMessageResponse retVal = null;
            try
            {
                // ViewerIdentification.LinePathAllStations with the caller's line-control flag and
                // station type 0.
                var request = new SendMessageRequest(ViewerIdentification.LinePathAllStations,
                                                     null,
                                                     linePath,
                                                     messageText,
                                                     extendedDescription, acknowledgementType,
                                                     callbackRequest,
                                                     priority,
                                                     severityLevel,
                                                     answers,
                                                     siplaceProDbId,
                                                     defaultAnswerIndex,
                                                     extendedDescriptionDefault,
                                                     sendToLineControlViewerAsWell,
                                                     0) {ClientRegistration = _clientRegistration};

                var ds = GetChannel();
                retVal = EndpointCache.DoReliableCall<SendMessageResponse, IDisplayService, SendMessageRequest>(
                    "DisplayServiceClient", _currentDsEndpoint,
                    ds.SendMessage, request);
            }
            catch (Exception e)
            {
                Logger.DoLog(
                    Logger.LogLevel.Error,
                    "DisplayServiceClient.SendMessageByLinePathAllStations({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}) got Exception: {11}",
                    linePath, messageText, extendedDescription, acknowledgementType,
                    callbackRequest, priority,
                    severityLevel, answers.Log(), defaultAnswerIndex, extendedDescriptionDefault,
                    sendToLineControlViewerAsWell, e);
                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.SendMessageByLinePathAllStations() finished, returning {0}", retVal);
            }
            return retVal;
        }


        /// <summary>
        /// Only one overload exists, and it has no line-control parameter: the request sets that
        /// flag to true.
        /// </summary>
        public SendMessageResponse SendMessageByLinePathNoStations(string linePath, string messageText,
                                                                   string extendedDescription,
                                                                   AcknowledgementType acknowledgementType,
                                                                   bool callbackRequest, int priority,
                                                                   SeverityLevel severityLevel,
                                                                   List<Answer> answers, string siplaceProDbId,
                                                                   int defaultAnswerIndex,
                                                                   bool extendedDescriptionDefault)
        {
            Logger.DoLog(
                "DisplayServiceClient.SendMessageByLinePathNoStations({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}) called",
                linePath, messageText, extendedDescription, acknowledgementType, callbackRequest, priority,
                severityLevel, answers.Log(), defaultAnswerIndex, extendedDescriptionDefault);


            // Check the parameters first
            if (string.IsNullOrEmpty(linePath))
            {
                throw new Exception("Please specify a line path!");
            }

            CheckMessage(messageText, acknowledgementType, priority, severityLevel, answers);


            SendMessageResponse retVal = null;
            try
            {
                // ViewerIdentification.LinePathNoStations. The fixed true is the
                // sendToLineControlViewerAsWell argument, and 0 is the station type.
                var request = new SendMessageRequest(ViewerIdentification.LinePathNoStations,
                                                     null,
                                                     linePath,
                                                     messageText,
                                                     extendedDescription, acknowledgementType,
                                                     callbackRequest,
                                                     priority,
                                                     severityLevel,
                                                     answers,
                                                     siplaceProDbId,
                                                     defaultAnswerIndex,
                                                     extendedDescriptionDefault,
                                                     true,
                                                     0) {ClientRegistration = _clientRegistration};

                var ds = GetChannel();
                retVal = EndpointCache.DoReliableCall<SendMessageResponse, IDisplayService, SendMessageRequest>(
                    "DisplayServiceClient", _currentDsEndpoint,
                    ds.SendMessage, request);
            }
            catch (Exception e)
            {
                Logger.DoLog(
                    Logger.LogLevel.Error,
                    "DisplayServiceClient.SendMessageByLinePathNoStations({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}) got Exception: {10}",
                    linePath, messageText, extendedDescription, acknowledgementType,
                    callbackRequest, priority,
                    severityLevel, answers.Log(), defaultAnswerIndex, extendedDescriptionDefault, e);
                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.SendMessageByLinePathNoStations() finished, returning {0}", retVal);
            }
            return retVal;
        }

        #endregion

        /// <summary>
        /// The UpdateMessage overloads send whatever they don't take as null text or description, a
        /// null description flag, int.MinValue priority and SeverityLevel.NoSet. UpdateMessageEx's
        /// checks let all of these values through.
        /// </summary>
        public List<MessageDeliveryDetails>
            UpdateMessage(string messageGUID, string updatedMessageText, string updatedExtendedDescription,
                          int updatedPriority, SeverityLevel updatedSeverityLevel)
        {
            return UpdateMessageEx(messageGUID, updatedMessageText, updatedExtendedDescription, null,
                                   updatedPriority, updatedSeverityLevel);
        }


        /// <summary>
        /// Passes SeverityLevel.NoSet as the severity and keeps the other three values.
        /// </summary>
        public List<MessageDeliveryDetails> UpdateMessage(string messageGUID, string updatedMessageText,
                                                          string updatedExtendedDescription, int updatedPriority)
        {
            return UpdateMessageEx(messageGUID, updatedMessageText, updatedExtendedDescription, null,
                                   updatedPriority, SeverityLevel.NoSet);
        }

        /// <summary>
        /// Passes int.MinValue as the priority and NoSet as the severity.
        /// </summary>
        public List<MessageDeliveryDetails> UpdateMessage(string messageGUID, string updatedMessageText,
                                                          string updatedExtendedDescription)
        {
            return UpdateMessageEx(messageGUID, updatedMessageText, updatedExtendedDescription, null,
                                   int.MinValue, SeverityLevel.NoSet);
        }

        /// <summary>
        /// Only the text is given; the description goes as null.
        /// </summary>
        public List<MessageDeliveryDetails> UpdateMessage(string messageGUID, string updatedMessageText)
        {
            return UpdateMessageEx(messageGUID, updatedMessageText, null, null,
                                   int.MinValue, SeverityLevel.NoSet);
        }

        /// <summary>
        /// Obsolete. It sends an update with only the GUID and every other field in its unset form.
        /// </summary>
        [Obsolete]
        public List<MessageDeliveryDetails> UpdateMessage(string messageGUID)
        {
            return UpdateMessageEx(messageGUID, null, null, null,
                                   int.MinValue, SeverityLevel.NoSet);
        }


        /// <summary>
        /// Obsolete. The bool converts implicitly to bool?, so this overload always sends a
        /// concrete description flag, never null.
        /// </summary>
        [Obsolete("Please use UpdateMessageEx() instead.")]
        public List<MessageDeliveryDetails> UpdateMessage(string messageGUID,
                                                          string updatedMessageText,
                                                          string updatedExtendedDescription,
                                                          bool updatedExtendedDescriptionDefault,
                                                          int updatedPriority,
                                                          SeverityLevel updatedSeverityLevel)
        {
            return UpdateMessageEx(messageGUID, updatedMessageText, updatedExtendedDescription,
                                   updatedExtendedDescriptionDefault,
                                   updatedPriority, updatedSeverityLevel);
        }

        public List<MessageDeliveryDetails> UpdateMessageEx(string messageGUID,
                                                            string updatedMessageText,
                                                            string updatedExtendedDescription,
                                                            bool? updatedExtendedDescriptionDefault,
                                                            int updatedPriority,
                                                            SeverityLevel updatedSeverityLevel)
        {
            // Full update. The checks run before the try, so a rejected argument is neither logged
            // as an error nor followed by the "finished" entry.
            Logger.DoLog("DisplayServiceClient.UpdateMessage({0}, {1}, {2}, {3}, {4}, {5}) called", messageGUID,
                         updatedMessageText, updatedExtendedDescription, updatedExtendedDescriptionDefault,
                         updatedPriority,
                         updatedSeverityLevel);

            // Check the parameters first
            if (string.IsNullOrEmpty(messageGUID) || CheckGuid(messageGUID) == false)
            {
                throw new Exception("Please specify at a valid Message Guid");
            }

            // Null text passes and empty text is rejected. For example, "" throws while null is
            // sent on as is.
            if (updatedMessageText != null && updatedMessageText == string.Empty)
            {
                throw new ArgumentException("Please specify a message text!", nameof(updatedMessageText));
            }

            // int.MinValue skips the range check. Any other value must lie between -1 and 100
            // inclusive, so -1 passes and -2 or 101 throw.
            if (updatedPriority != int.MinValue && (updatedPriority < -1 || updatedPriority > 100))
            {
                throw new ArgumentException("Please specify a priority value between 0 and 100!",
                                            nameof(updatedPriority));
            }

            // NoSet is accepted here in addition to the four severities that CheckMessage allows
            // for new messages.
            if (updatedSeverityLevel != SeverityLevel.NoSet && updatedSeverityLevel != SeverityLevel.Hint &&
                updatedSeverityLevel != SeverityLevel.Information &&
                updatedSeverityLevel != SeverityLevel.Warning
                && updatedSeverityLevel != SeverityLevel.Error)
            {
                throw new ArgumentException("Please specify a valid SeverityLevel!", nameof(updatedSeverityLevel));
            }


            List<MessageDeliveryDetails> retVal = null;
            try
            {
                var request = new UpdateMessageRequest(messageGUID, updatedMessageText, updatedExtendedDescription,
                                                       updatedExtendedDescriptionDefault,
                                                       updatedPriority, updatedSeverityLevel);

                var ds = GetChannel();
                var response =
                    EndpointCache.DoReliableCall<UpdateMessageResponse, IDisplayService, UpdateMessageRequest>(
                        "DisplayServiceClient", _currentDsEndpoint,
                        ds.UpdateMessage, request);
                // Returns the delivery details from the response without any check.
                retVal = response.DeliveryDetails;
            }
            catch (Exception e)
            {
                Logger.DoLog(Logger.LogLevel.Error,
                             "UpdateMessageEx({0}, {1}, {2}, {3}, {4}) got exception: {5}",
                             messageGUID, updatedMessageText, updatedExtendedDescription, updatedPriority,
                             updatedSeverityLevel, e);
                throw;
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.UpdateMessage() finished, returning {0}", retVal.Log());
            }

            return retVal;
        }

        /// <summary>
        /// Called once from the constructor. It attaches the handler a single time, so calling it
        /// again would add a second subscription.
        /// </summary>
        private void StartCheckAliveTimer()
        {
            // ProxyEndpointHelper.CheckAliveFrequency goes straight into the Interval, which
            // System.Timers.Timer counts in milliseconds.
            _timerCheckAlive.Interval = ProxyEndpointHelper.CheckAliveFrequency;
            _timerCheckAlive.Elapsed += timerCheckAlive_OnElapsed;
            // The handler runs directly once on the constructing thread. Its finally sets Enabled
            // to true, which is what first starts the timer.
            timerCheckAlive_OnElapsed(null, null);
        }

        /// <summary>
        /// Turns the timer off while a ping runs, so a slow check does not overlap with the next
        /// tick. Re-enabling it in the finally block restarts the full interval after every check.
        /// </summary>
        private void timerCheckAlive_OnElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _timerCheckAlive.Enabled = false;

                CheckAlive();
            }
            finally
            {
                _timerCheckAlive.Enabled = true;
            }
        }

        /// <summary>
        /// Public, and also called from the timer. It returns whether the service answered a ping
        /// and raises a reachability event only when the state changes.
        /// </summary>
        public bool CheckAlive()
        {
            // Held across the whole ping, so a ping that waits up to the 30-second channel limit
            // delays pings from every other instance.
            lock (LockObject)
            {
                try
                {
                    Logger.DoLog("Calling CheckAlive()");
                    // The ping carries the callback identifier, the registration id and the
                    // callback address.
                    var request = new PingRequest(_callbackIdentifier, _clientRegistrationId,
                                                  _currentCallbackEndpoint);

                    // Uses the 30-second channel variant from GetChannel.
                    var ds = GetChannel(true);
                    var response = EndpointCache.DoReliableCall<PingResponse, IDisplayService, PingRequest>(
                        "DisplayServiceClient", _currentDsEndpoint, ds.Ping, request);
                    // The worker process id is only logged; nothing else reads it.
                    var workerProcessId = response.ProcessId;

                    Logger.DoLog("CheckAlive(): Got WorkerProcessId: " + workerProcessId);

                    // A change from unreachable to reachable raises ServiceConnected. Successes in
                    // a row raise nothing more.
                    if (IsServiceAlive == false)
                    {
                        FireServiceConnectedEvent("Display Service is running.");
                    }
                    IsServiceAlive = true;
                }
                catch (Exception e)
                {
                    // A CommunicationException, the base type of WCF's communication errors, is
                    // logged as a warning, and anything else only at debug level. Both cases mark
                    // the service as down.
                    if (e is CommunicationException)
                    {
                        Logger.DoLog(
                            "CheckAlive() found Display Service not to be running: " + e,
                            Logger.LogLevel.Warning);
                    }
                    else
                    {
                        Logger.DoLog("CheckAlive() got exception: " + e,
                                     Logger.LogLevel.Debug);
                    }

                    // Only the change from reachable to unreachable raises ServiceUnreachable,
                    // with the full exception text as the comment.
                    if (IsServiceAlive)
                    {
                        FireServiceUnreachableEvent(e.ToString());
                    }

                    IsServiceAlive = false;
                    // Dropping the channels and the factory means the next GetChannel starts from
                    // null instead of reusing a channel from the failed attempt.
                    ClearProxy();
                }
            }

            return IsServiceAlive;
        }


        /// <summary>
        /// Takes the factory lock, so GetChannel cannot hand out a channel during the release.
        /// EndpointCache gets the class's fixed key and a one-second TimeSpan.
        /// </summary>
        internal void ClearProxy()
        {
            lock (_lockObjectFactory)
            {
                EndpointCache.ReleaseAllChannels("DisplayServiceClient", TimeSpan.FromSeconds(1));
                _factory = null;
            }
        }

        /// <summary>
        /// Raises ConfirmationReceived on the calling thread, or through a synchronous Send to the
        /// captured context, so the caller waits until the handlers finish. Handler exceptions are
        /// logged and not passed on.
        /// </summary>
        internal void FireConfirmationReceivedEvent(ConfirmationReceivedRequest request)
        {
            try
            {
                if (ConfirmationReceived != null)
                {
                    if (_sync != null && MarshalEventsToSessionCreatorThread)
                    {
                        // The lambda reads request from the enclosing call, which is why Send
                        // receives null as its state argument.
                        SendOrPostCallback callback = state => { ConfirmationReceived(request); };
                        _sync.Send(callback, null);
                    }
                    else
                    {
                        ConfirmationReceived(request);
                    }
                }
            }
            catch (ThreadAbortException tae)
            {
                Logger.DoLog("FireConfirmationReceivedEvent callback got ThreadAbortException: " + tae);
            }
            catch (Exception e)
            {
                Logger.DoLog("FireConfirmationReceivedEvent callback got exception: " + e,
                             Logger.LogLevel.Error);
            }
        }

        /// <summary>
        /// Starts one background thread per event. CheckAlive, which still holds the static lock,
        /// therefore returns without waiting for handlers or for a synchronous Send to the captured
        /// context.
        /// </summary>
        internal void FireServiceUnreachableEvent(string strComment)
        {
            try
            {
                Logger.DoLog("FireServiceUnreachableEvent: " + strComment);

                ParameterizedThreadStart ts = FireServiceUnreachable;
                // Background threads do not keep the process alive. If the process exits before
                // this thread runs, the handlers are never called.
                var t = new Thread(ts) {IsBackground = true, Name = "FireServiceUnreachableEvent"};
                t.Start(strComment);
            }
            catch (Exception e)
            {
                Logger.DoLog("FireServiceUnreachableEvent callback got exception: " + e,
                             Logger.LogLevel.Error);
            }
        }

        /// <summary>
        /// Thread body. The comment arrives as object and is cast back to string, and handlers
        /// receive this client's fixed service endpoint with it.
        /// </summary>
        private void FireServiceUnreachable(object param)
        {
            try
            {
                var strComment = (string) param;
                // With no subscribers nothing is raised, and the comment is already in the log
                // from FireServiceUnreachableEvent.
                if (ServiceUnreachable != null)
                {
                    if (_sync != null && MarshalEventsToSessionCreatorThread)
                    {
                        SendOrPostCallback callback = state => { ServiceUnreachable(_currentDsEndpoint, strComment); };
                        _sync.Send(callback, null);
                    }
                    else
                    {
                        ServiceUnreachable(_currentDsEndpoint, strComment);
                    }
                }
            }
            catch (ThreadAbortException tae)
            {
                // The ThreadAbortException is logged, and the runtime raises it again at the end
                // of this catch block.
                Logger.DoLog("FireServiceUnreachable callback got ThreadAbortException: " + tae);
            }
            catch (Exception e)
            {
                Logger.DoLog("FireServiceUnreachable callback got exception: " + e,
                             Logger.LogLevel.Error);
            }
        }

        /// <summary>
        /// Same pattern as FireServiceUnreachableEvent. A separate background thread keeps
        /// CheckAlive from blocking on the handlers.
        /// </summary>
        internal void FireServiceConnectedEvent(string strComment)
        {
            try
            {
                Logger.DoLog("FireServiceConnectedEvent: " + strComment);

                ParameterizedThreadStart ts = FireServiceConnected;
                var t = new Thread(ts) {IsBackground = true, Name = "FireServiceConnectedEvent"};
                t.Start(strComment);
            }
            catch (Exception e)
            {
                Logger.DoLog("FireServiceConnectedEvent callback got exception: " + e,
                             Logger.LogLevel.Error);
            }
        }

        /// <summary>
        /// Thread body for ServiceConnected. It passes the service endpoint and the comment,
        /// marshalled the same way as ServiceUnreachable.
        /// </summary>
        private void FireServiceConnected(object param)
        {
            try
            {
                var strComment = (string) param;
                if (ServiceConnected != null)
                {
                    if (_sync != null && MarshalEventsToSessionCreatorThread)
                    {
                        SendOrPostCallback callback = state => { ServiceConnected(_currentDsEndpoint, strComment); };
                        _sync.Send(callback, null);
                    }
                    else
                    {
                        ServiceConnected(_currentDsEndpoint, strComment);
                    }
                }
            }
            catch (ThreadAbortException tae)
            {
                // The ThreadAbortException is logged, and the runtime raises it again at the end
                // of this catch block.
                Logger.DoLog("FireServiceConnected callback got ThreadAbortException: " + tae);
            }
            catch (Exception e)
            {
                Logger.DoLog("FireServiceConnected callback got exception: " + e,
                             Logger.LogLevel.Error);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            Logger.DoLog("DisplayServiceClient.Dispose() called");

            // The flag makes a second Dispose do nothing. Dispose(bool) catches its own
            // exceptions, so the flag is set once it returns.
            try
            {
                if (_disposed == false)
                {
                    Dispose(true);
                    _disposed = true;
                }
            }
            finally
            {
                Logger.DoLog("DisplayServiceClient.Dispose() finished");
            }
        }

        /// <summary>
        /// Shared by Dispose, the failed constructor and the finalizer. The outer catch logs
        /// anything and never rethrows, so no exception leaves it.
        /// </summary>
        private void Dispose(bool bDisposing)
        {
            try
            {
                Logger.DoLog("DisplayServiceClient.Dispose({0}) called", bDisposing);

                // With unregistering on, the service forgets this client; that path also stops the
                // callback host. Otherwise only the local host is stopped and the registration
                // stays on the service, so a later client can reuse the id. A failed unregister is
                // logged, so the timer and the channels below are still released.
                try
                {
                    if (_unregisterOnDispose)
                    {
                        UnregisterClientInternal();
                    }
                    else
                    {
                        StopCallbackService();
                    }
                }
                catch (Exception e)
                {
                    Logger.DoLog("DisplayServiceClient.Dispose(): unregistering failed", Logger.LogLevel.Error, e);
                }

                // Turns the timer off and detaches the handler, so no new CheckAlive starts from
                // the timer after this, even if a running handler re-enables it.
                if (_timerCheckAlive != null)
                {
                    _timerCheckAlive.Enabled = false;
                    _timerCheckAlive.Elapsed -= timerCheckAlive_OnElapsed;
                }
                // Channels are released after the unregister step, which still needs one to reach
                // the service.
                ClearProxy();

                // SuppressFinalize runs only on the disposing path. After Dispose or a failed
                // constructor, the finalizer therefore does not run for this object.
                if (bDisposing)
                {
                    // No managed resources to release
                    // Unmanaged resources must not be released here

                    // Call SuppressFinalize in case a subclass
                    // implements a finalizer.
                    GC.SuppressFinalize(this);
                }
            }
            catch (Exception e)
            {
                Logger.DoLog("DisplayServiceClient.Dispose", Logger.LogLevel.Error, e);
            }
        }

        /// <summary>
        /// Runs on the finalizer thread only if Dispose(true) was never reached. It takes the same
        /// path, so with unregistering on it sends an unregister request from that thread.
        /// </summary>
        ~DisplayServiceClient()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal for readability and maintainability.
            Logger.DoLog("~DisplayServiceClient() finalizer called");
            try
            {
                // Passing false skips SuppressFinalize, which has no effect once finalization has
                // begun.
                Dispose(false);
            }
            finally
            {
                Logger.DoLog("~DisplayServiceClient() finalizer finished");
            }
        }

        #endregion
    }
}
