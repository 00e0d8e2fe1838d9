/*
 * Defines the two WCF contracts of the display service. IDisplayService is what clients call to
 * register, send, update, revoke and query messages. IDisplayServiceCallback is what each client
 * hosts so the service can report confirmations and ping it back. Every IDisplayService operation
 * declares DisplayServiceFault as its typed fault, and the callback operations declare none.
 */
#region Using Directives

using System.Collections.Generic;
using System.ServiceModel;
using Cyretix.As.Oib.DisplayService.Contracts.Data;
using Cyretix.As.Oib.DisplayService.Contracts.Faults;
using Cyretix.As.Oib.DisplayService.Contracts.Messages;

#endregion Using Directives

namespace Cyretix.As.Oib.DisplayService.Contracts.Service
{
    /// <summary>
    /// The Display Service, as the proxy calls it.
    /// </summary>
    [ServiceContract]
    public interface IDisplayService
    {
        /// <summary>
        /// The returned registration carries the ClientGUID that later requests use to name this
        /// client.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(DisplayServiceFault))]
        ClientRegistrationResponse RegisterClient(ClientRegistrationRequest request);

        [OperationContract]
        [FaultContract(typeof(DisplayServiceFault))]
        ClientUnregistrationResponse UnregisterClient(ClientUnregistrationRequest request);

        [OperationContract]
        [FaultContract(typeof(DisplayServiceFault))]
        PingResponse Ping(PingRequest request);

        /// <summary>
        /// This is the only operation that takes no request message.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(DisplayServiceFault))]
        List<ViewerRegistration> GetAllViewers();

        [OperationContract]
        [FaultContract(typeof(DisplayServiceFault))]
        SendMessageResponse SendMessage(SendMessageRequest request);

        [OperationContract]
        [FaultContract(typeof(DisplayServiceFault))]
        UpdateMessageResponse UpdateMessage(UpdateMessageRequest request);

        [OperationContract]
        [FaultContract(typeof(DisplayServiceFault))]
        RevokeMessageResponse RevokeMessage(RevokeMessageRequest request);

        [OperationContract]
        [FaultContract(typeof(DisplayServiceFault))]
        GetMessageStatesResponse GetMessageStates(GetMessageStatesRequest request);
    }

    /// <summary>
    /// The callback every client hosts at the address it registered with.
    /// </summary>
    [ServiceContract]
    public interface IDisplayServiceCallback
    {
        /// <summary>
        /// This is request-reply, not one-way, so the service's call returns only after the client
        /// has answered.
        /// </summary>
        [OperationContract]
        ConfirmationReceivedResponse ConfirmationReceived(ConfirmationReceivedRequest request);

        [OperationContract]
        PingResponse Ping(PingRequest request);
    }
}
