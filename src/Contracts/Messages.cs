/*
 * Defines the data contracts exchanged with the Display Service. There is a request and a response
 * type for registering, unregistering, pinging, sending, updating, revoking and querying message
 * states, plus the confirmation the service sends to a client's callback. The constructors only
 * copy their arguments. DataContractSerializer does not run constructors when it reads a message,
 * so constructor defaults apply only to objects built in code. Any member missing from a received
 * message keeps its default, e.g. a null list.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Cyretix.As.Oib.DisplayService.Contracts.Data;
using Cyretix.As.Oib.DisplayService.Contracts.Data.Types;

#endregion Using Directives

namespace Cyretix.As.Oib.DisplayService.Contracts.Messages
{
    /// <summary>
    /// Registers a new client (empty id) or updates the registration with the given id.
    /// </summary>
    [DataContract]
    public class ClientRegistrationRequest
    {
        /// <summary>
        /// Passes Guid.Empty as the registration id, so a request built this way always asks for a
        /// new registration.
        /// </summary>
        public ClientRegistrationRequest(string callbackIdentifier, string callbackEndpoint)
            : this(callbackIdentifier, Guid.Empty, callbackEndpoint)
        {
        }

        public ClientRegistrationRequest(string callbackIdentifier, Guid clientRegistrationId, string callbackEndpoint)
        {
            CallbackIdentifier = callbackIdentifier;
            ClientRegistrationId = clientRegistrationId;
            CallbackEndpoint = callbackEndpoint;
        }

        [DataMember]
        public string CallbackIdentifier { get; set; }

        /// <summary>
        /// A Guid, unlike the string ClientGUID of ClientRegistration and
        /// ClientUnregistrationRequest, so an id kept as a string must be parsed to fill this.
        /// </summary>
        [DataMember]
        public Guid ClientRegistrationId { get; set; }

        [DataMember]
        public string CallbackEndpoint { get; set; }
    }

    [DataContract]
    public class ClientRegistrationResponse
    {
        [DataMember]
        public ClientRegistration ClientRegistration { get; set; }
    }

    [DataContract]
    public class ClientUnregistrationRequest
    {
        /// <summary>
        /// Takes the string form of the id, as held in ClientRegistration.ClientGUID.
        /// </summary>
        public ClientUnregistrationRequest(string clientGuid)
        {
            ClientGUID = clientGuid;
        }

        [DataMember]
        public string ClientGUID { get; set; }
    }

    [DataContract]
    public class ClientUnregistrationResponse
    {
        [DataMember]
        public bool Unregistered { get; set; }
    }

    /// <summary>
    /// Sent by a client to the service, and by the service to a client's callback.
    /// </summary>
    [DataContract]
    public class PingRequest
    {
        /// <summary>
        /// The same three fields as ClientRegistrationRequest, but there is no constructor that
        /// defaults the id.
        /// </summary>
        public PingRequest(string callbackIdentifier, Guid clientRegistrationId, string callbackEndpoint)
        {
            CallbackIdentifier = callbackIdentifier;
            ClientRegistrationId = clientRegistrationId;
            CallbackEndpoint = callbackEndpoint;
        }

        [DataMember]
        public string CallbackIdentifier { get; set; }

        [DataMember]
        public Guid ClientRegistrationId { get; set; }

        [DataMember]
        public string CallbackEndpoint { get; set; }
    }

    [DataContract]
    public class PingResponse
    {
        [DataMember]
        public int ProcessId { get; set; }
    }

    /// <summary>
    /// A message to show. ViewerIdentification tells whether ViewerRegistrations or Path selects
    /// the viewers.
    /// </summary>
    [DataContract]
    public class SendMessageRequest
    {
        /// <summary>
        /// Passes a null Path and a null DatabaseId, false for SendToLineControlViewerAsWell and 0
        /// for StationType. Because Path stays null, a request built this way suits only the
        /// ViewerRegistrations identification.
        /// </summary>
        public SendMessageRequest(ViewerIdentification viewerIdentification,
                                  List<ViewerRegistration> viewerRegistrations, string messageText,
                                  string extendedDescription, AcknowledgementType acknowledgementType,
                                  bool callbackRequest, int priority, SeverityLevel severityLevel,
                                  List<Answer> answers, int defaultAnswerIndex, bool extendedDescriptionDefault)
            : this(viewerIdentification, viewerRegistrations, null, messageText, extendedDescription,
                   acknowledgementType, callbackRequest, priority, severityLevel, answers, null,
                   defaultAnswerIndex, extendedDescriptionDefault, false, 0)
        {
        }

        public SendMessageRequest(ViewerIdentification viewerIdentification,
                                  List<ViewerRegistration> viewerRegistrations, string path, string messageText,
                                  string extendedDescription, AcknowledgementType acknowledgementType,
                                  bool callbackRequest, int priority, SeverityLevel severityLevel,
                                  List<Answer> answers, string databaseId, int defaultAnswerIndex,
                                  bool extendedDescriptionDefault, bool sendToLineControlViewerAsWell,
                                  int stationType)
        {
            // The lists are stored as the same List objects the caller passed, not copies, so
            // later changes by the caller show in the request.
            ViewerIdentification = viewerIdentification;
            ViewerRegistrations = viewerRegistrations;
            Path = path;
            MessageText = messageText;
            ExtendedDescription = extendedDescription;
            AcknowledgementType = acknowledgementType;
            CallbackRequest = callbackRequest;
            Priority = priority;
            SeverityLevel = severityLevel;
            Answers = answers;
            DatabaseId = databaseId;
            DefaultAnswerIndex = defaultAnswerIndex;
            ExtendedDescriptionDefault = extendedDescriptionDefault;
            SendToLineControlViewerAsWell = sendToLineControlViewerAsWell;
            StationType = stationType;
        }

        /// <summary>
        /// Neither constructor sets this, so it stays null until the sender assigns it.
        /// </summary>
        [DataMember]
        public ClientRegistration ClientRegistration { get; set; }

        [DataMember]
        public ViewerIdentification ViewerIdentification { get; set; }

        [DataMember]
        public List<ViewerRegistration> ViewerRegistrations { get; set; }

        /// <summary>
        /// The station path or line path, for the identifications other than ViewerRegistrations.
        /// </summary>
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string MessageText { get; set; }

        [DataMember]
        public string ExtendedDescription { get; set; }

        [DataMember]
        public AcknowledgementType AcknowledgementType { get; set; }

        /// <summary>
        /// When true, the service calls the sender's callback once the message is confirmed.
        /// </summary>
        [DataMember]
        public bool CallbackRequest { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public SeverityLevel SeverityLevel { get; set; }

        [DataMember]
        public List<Answer> Answers { get; set; }

        /// <summary>
        /// The id of the database record the message refers to, if any; passed on as given.
        /// </summary>
        [DataMember]
        public string DatabaseId { get; set; }

        /// <summary>
        /// Passed on as a plain int alongside Answers.
        /// </summary>
        [DataMember]
        public int DefaultAnswerIndex { get; set; }

        [DataMember]
        public bool ExtendedDescriptionDefault { get; set; }

        [DataMember]
        public bool SendToLineControlViewerAsWell { get; set; }

        [DataMember]
        public int StationType { get; set; }
    }

    [DataContract]
    public class SendMessageResponse
    {
        /// <summary>
        /// The new message's id, for UpdateMessage, RevokeMessage and GetMessageStates.
        /// </summary>
        [DataMember]
        public string MessageGUID { get; set; }

        [DataMember]
        public List<MessageDeliveryDetails> DeliveryDetails { get; set; }
    }

    /// <summary>
    /// A partial update: null texts, a null flag, int.MinValue priority and NoSet severity leave
    /// their fields unchanged.
    /// </summary>
    [DataContract]
    public class UpdateMessageRequest
    {
        /// <summary>
        /// Example: (guid, "Shift change at 14:30", null, null, int.MinValue, NoSet severity)
        /// changes only the text. Passing 0 as the priority would instead set it to 0.
        /// </summary>
        public UpdateMessageRequest(string messageGuid, string messageText, string extendedDescription,
                                    bool? extendedDescriptionDefault, int priority, SeverityLevel severityLevel)
        {
            MessageGUID = messageGuid;
            MessageText = messageText;
            ExtendedDescription = extendedDescription;
            ExtendedDescriptionDefault = extendedDescriptionDefault;
            Priority = priority;
            SeverityLevel = severityLevel;
        }

        [DataMember]
        public string MessageGUID { get; set; }

        [DataMember]
        public string MessageText { get; set; }

        [DataMember]
        public string ExtendedDescription { get; set; }

        /// <summary>
        /// Nullable, so that null can mean unchanged, unlike the plain bool of the same name in
        /// SendMessageRequest.
        /// </summary>
        [DataMember]
        public bool? ExtendedDescriptionDefault { get; set; }

        /// <summary>
        /// An int cannot be null, so int.MinValue is the value that means unchanged.
        /// </summary>
        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public SeverityLevel SeverityLevel { get; set; }
    }

    [DataContract]
    public class UpdateMessageResponse
    {
        [DataMember]
        public List<MessageDeliveryDetails> DeliveryDetails { get; set; }
    }

    [DataContract]
    public class RevokeMessageRequest
    {
        /// <summary>
        /// Has no constructor, so the id is set with an object initializer.
        /// </summary>
        [DataMember]
        public string MessageGUID { get; set; }
    }

    [DataContract]
    public class RevokeMessageResponse
    {
        [DataMember]
        public bool Revoked { get; set; }
    }

    /// <summary>
    /// Without a MessageGuid, asks for every message of the client.
    /// </summary>
    [DataContract]
    public class GetMessageStatesRequest
    {
        /// <summary>
        /// Not set by any constructor. It names the client whose messages are returned when
        /// MessageGuid is not given.
        /// </summary>
        [DataMember]
        public ClientRegistration ClientRegistration { get; set; }

        /// <summary>
        /// Spelled MessageGuid here and MessageGUID elsewhere. A DataMember without a Name takes
        /// the property name, so the name on the wire differs in the same way.
        /// </summary>
        [DataMember]
        public string MessageGuid { get; set; }
    }

    [DataContract]
    public class GetMessageStatesResponse
    {
        [DataMember]
        public List<MessageState> MessageStates { get; set; }
    }

    /// <summary>
    /// Sent to the sender's callback when the operator confirms a message it asked a callback for.
    /// </summary>
    [DataContract]
    public class ConfirmationReceivedRequest
    {
        [DataMember]
        public string MessageGUID { get; set; }

        [DataMember]
        public string AnswerText { get; set; }
    }

    /// <summary>
    /// Has no members: the callback returns only an empty reply.
    /// </summary>
    [DataContract]
    public class ConfirmationReceivedResponse
    {
    }
}
