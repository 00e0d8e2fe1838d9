// Stand-in for the Display Service server and its station viewers, for running and testing the
// proxy on one machine. It keeps clients and messages in memory; it is not the real service.

#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Cyretix.As.Oib.Common.Utilities;
using Cyretix.As.Oib.DisplayService.Contracts.Data;
using Cyretix.As.Oib.DisplayService.Contracts.Data.Types;
using Cyretix.As.Oib.DisplayService.Contracts.Faults;
using Cyretix.As.Oib.DisplayService.Contracts.Messages;
using Cyretix.As.Oib.DisplayService.Contracts.Service;

#endregion Using Directives

namespace Cyretix.As.Oib.DisplayService.Stub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DisplayServiceStub : IDisplayService
    {
        private readonly object _lock = new object();
        private readonly List<string> _viewers;
        private readonly Dictionary<Guid, ClientRegistrationRequest> _clients = new Dictionary<Guid, ClientRegistrationRequest>();
        private readonly Dictionary<Guid, Message> _messages = new Dictionary<Guid, Message>();

        /// <param name="viewers">Viewer paths in order: "Line1" is the line-control viewer of Line1,
        /// "Line1/Station1" a station of it.</param>
        public DisplayServiceStub(IEnumerable<string> viewers)
        {
            _viewers = viewers.Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
        }

        /// <summary>
        /// Hosts this service on this machine at the address the proxy builds for the port.
        /// </summary>
        public ServiceHost Open(int port)
        {
            var host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(IDisplayService), EndpointHelper.CreateTcpBinding("", false),
                                    "net.tcp://" + Environment.MachineName + ":" + port + "/Cyretix.As.OIB.DisplayService");
            host.Open();
            return host;
        }

        public ClientRegistrationResponse RegisterClient(ClientRegistrationRequest request)
        {
            var id = request.ClientRegistrationId == Guid.Empty ? Guid.NewGuid() : request.ClientRegistrationId;
            lock (_lock)
            {
                _clients[id] = request;
            }

            Console.WriteLine("registered client {0} with callback {1}", id, request.CallbackEndpoint);
            return new ClientRegistrationResponse {ClientRegistration = new ClientRegistration {ClientGUID = id.ToString()}};
        }

        public ClientUnregistrationResponse UnregisterClient(ClientUnregistrationRequest request)
        {
            Guid id;
            lock (_lock)
            {
                var unregistered = Guid.TryParse(request.ClientGUID, out id) && _clients.Remove(id);
                Console.WriteLine("unregistered client {0}: {1}", request.ClientGUID, unregistered);
                return new ClientUnregistrationResponse {Unregistered = unregistered};
            }
        }

        public PingResponse Ping(PingRequest request)
        {
            return new PingResponse {ProcessId = Process.GetCurrentProcess().Id};
        }

        public List<ViewerRegistration> GetAllViewers()
        {
            return _viewers.Select(v => new ViewerRegistration {ViewerPath = v}).ToList();
        }

        public SendMessageResponse SendMessage(SendMessageRequest request)
        {
            var viewers = SelectViewers(request);
            if (viewers.Count == 0)
            {
                throw Fault("No viewer matches the message's " + request.ViewerIdentification + ".");
            }

            var message = new Message {Id = Guid.NewGuid(), Request = request, Viewers = viewers, State = "Shown"};
            lock (_lock)
            {
                _messages.Add(message.Id, message);
            }

            Console.WriteLine("message {0} shown on {1}: {2}", message.Id, string.Join(", ", viewers), request.MessageText);
            return new SendMessageResponse {MessageGUID = message.Id.ToString(), DeliveryDetails = message.DeliveryDetails()};
        }

        public UpdateMessageResponse UpdateMessage(UpdateMessageRequest request)
        {
            lock (_lock)
            {
                var message = Find(request.MessageGUID);
                if (message == null || message.State == "Revoked")
                {
                    throw Fault("Message " + request.MessageGUID + " is not shown.");
                }

                var shown = message.Request;
                shown.MessageText = request.MessageText ?? shown.MessageText;
                shown.ExtendedDescription = request.ExtendedDescription ?? shown.ExtendedDescription;
                shown.ExtendedDescriptionDefault = request.ExtendedDescriptionDefault ?? shown.ExtendedDescriptionDefault;
                shown.Priority = request.Priority == int.MinValue ? shown.Priority : request.Priority;
                shown.SeverityLevel = request.SeverityLevel == SeverityLevel.NoSet ? shown.SeverityLevel : request.SeverityLevel;
                Console.WriteLine("message {0} updated: {1}", message.Id, shown.MessageText);
                return new UpdateMessageResponse {DeliveryDetails = message.DeliveryDetails()};
            }
        }

        public RevokeMessageResponse RevokeMessage(RevokeMessageRequest request)
        {
            lock (_lock)
            {
                var message = Find(request.MessageGUID);
                var revoked = message != null && message.State != "Revoked";
                if (revoked)
                {
                    message.State = "Revoked";
                }

                Console.WriteLine("message {0} revoked: {1}", request.MessageGUID, revoked);
                return new RevokeMessageResponse {Revoked = revoked};
            }
        }

        public GetMessageStatesResponse GetMessageStates(GetMessageStatesRequest request)
        {
            lock (_lock)
            {
                var messages = string.IsNullOrEmpty(request.MessageGuid)
                                   ? _messages.Values.Where(m => m.Request.ClientRegistration?.ClientGUID == request.ClientRegistration?.ClientGUID)
                                   : new[] {Find(request.MessageGuid)}.Where(m => m != null);
                return new GetMessageStatesResponse
                       {
                           MessageStates = messages.Select(m => new MessageState
                                                                {
                                                                    MessageGUID = m.Id.ToString(),
                                                                    MessageText = m.Request.MessageText,
                                                                    State = m.State
                                                                }).ToList()
                       };
            }
        }

        /// <summary>
        /// The operator confirms a message at a viewer: it is marked confirmed and, where the
        /// sender asked for it, the sender's callback is told. Returns what happened.
        /// </summary>
        public string Confirm(string messageGuid, string answer)
        {
            ClientRegistrationRequest sender = null;
            lock (_lock)
            {
                var message = Find(messageGuid);
                if (message == null || message.State == "Revoked")
                {
                    return "message " + messageGuid + " is not shown";
                }

                message.State = "Confirmed";
                Guid clientId;
                if (message.Request.CallbackRequest && Guid.TryParse(message.Request.ClientRegistration?.ClientGUID, out clientId))
                {
                    _clients.TryGetValue(clientId, out sender);
                }
            }

            if (sender == null)
            {
                return "message " + messageGuid + " confirmed, no callback asked for";
            }

            CallClient(sender.CallbackEndpoint, callback => callback.ConfirmationReceived(
                new ConfirmationReceivedRequest {MessageGUID = messageGuid, AnswerText = answer}));
            return "message " + messageGuid + " confirmed, told " + sender.CallbackEndpoint;
        }

        /// <summary>
        /// Pings every registered client's callback: its process id, or why the ping failed.
        /// </summary>
        public Dictionary<Guid, string> PingClients()
        {
            List<KeyValuePair<Guid, ClientRegistrationRequest>> clients;
            lock (_lock)
            {
                clients = _clients.ToList();
            }

            var answers = new Dictionary<Guid, string>();
            foreach (var client in clients)
            {
                try
                {
                    var response = CallClient(client.Value.CallbackEndpoint, callback => callback.Ping(
                        new PingRequest("DisplayService", client.Key, client.Value.CallbackEndpoint)));
                    answers.Add(client.Key, response.ProcessId.ToString());
                }
                catch (Exception e)
                {
                    answers.Add(client.Key, e.GetType().Name + ": " + e.Message);
                }
            }

            return answers;
        }

        private static T CallClient<T>(string callbackEndpoint, Func<IDisplayServiceCallback, T> call)
        {
            var factory = new ChannelFactory<IDisplayServiceCallback>(EndpointHelper.CreateTcpBinding("", false), callbackEndpoint);
            try
            {
                return call(factory.CreateChannel());
            }
            finally
            {
                factory.Abort();
            }
        }

        private List<string> SelectViewers(SendMessageRequest request)
        {
            var path = request.Path;
            var stations = _viewers.Where(v => path != null && v.StartsWith(path + "/", StringComparison.Ordinal));
            IEnumerable<string> selected;
            switch (request.ViewerIdentification)
            {
                case ViewerIdentification.ViewerRegistrations:
                    var wanted = (request.ViewerRegistrations ?? new List<ViewerRegistration>()).Where(r => r != null).Select(r => r.ViewerPath);
                    return _viewers.Where(wanted.Contains).ToList();
                case ViewerIdentification.StationPath:
                    return _viewers.Where(v => v == path).ToList();
                case ViewerIdentification.LinePathFirstStation:
                    selected = stations.Take(1);
                    break;
                case ViewerIdentification.LinePathAllStations:
                    selected = stations;
                    break;
                default:
                    selected = Enumerable.Empty<string>();
                    break;
            }

            var lineControl = request.SendToLineControlViewerAsWell || request.ViewerIdentification == ViewerIdentification.LinePathNoStations;
            return (lineControl ? _viewers.Where(v => v == path) : Enumerable.Empty<string>()).Concat(selected).ToList();
        }

        private Message Find(string messageGuid)
        {
            Guid id;
            Message message;
            return Guid.TryParse(messageGuid, out id) && _messages.TryGetValue(id, out message) ? message : null;
        }

        private static FaultException<DisplayServiceFault> Fault(string reason)
        {
            Console.WriteLine("fault: " + reason);
            return new FaultException<DisplayServiceFault>(new DisplayServiceFault {Reason = reason}, reason);
        }

        private class Message
        {
            public Guid Id;
            public SendMessageRequest Request;
            public List<string> Viewers;
            public string State;

            public List<MessageDeliveryDetails> DeliveryDetails()
            {
                return Viewers.Select(v => new MessageDeliveryDetails {Viewer = new ViewerRegistration {ViewerPath = v}}).ToList();
            }
        }
    }
}
