/*
 * Delegates for client events: a received confirmation, and a service endpoint that became
 * connected or unreachable, with a comment.
 */
namespace Cyretix.As.Oib.DisplayService.Proxy.Architecture.Objects
{
	public delegate void ConfirmationReceivedEvent(Contracts.Messages.ConfirmationReceivedRequest confirmationReceivedRequest);

	public delegate void ServiceConnectedEvent(string strServiceEndpoint, string strComment);
	
	public delegate void ServiceUnreachableEvent(string strServiceEndpoint, string strComment);
}
