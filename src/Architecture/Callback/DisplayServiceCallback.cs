/*
 * Receives display service callbacks over WCF and hands each one to the client proxy that owns the
 * called endpoint. ConfirmationReceived reads the local address of the incoming channel, looks up
 * the matching DisplayServiceClient through ClientManager and raises that client's confirmation
 * event. Ping reports the current process id. Both methods catch and log any exception, then
 * return their response object.
 */
namespace Cyretix.As.Oib.DisplayService.Proxy.Architecture.Callback
{
	using System;
	using System.Diagnostics;
	using System.ServiceModel;

	using Cyretix.As.Oib.Common.Proxy.Logging;
	using Cyretix.As.Oib.DisplayService.Contracts.Messages;
	using Cyretix.As.Oib.DisplayService.Contracts.Service;
	using Cyretix.As.Oib.DisplayService.Proxy.Architecture.Objects;

	/// <summary>
	/// PerCall gives every incoming call a fresh instance, so routing relies on the channel address
	/// rather than on anything stored in this object.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
	internal class DisplayServiceCallback : IDisplayServiceCallback
	{
		#region Implementation of IDisplayServiceCallback
		public ConfirmationReceivedResponse ConfirmationReceived(ConfirmationReceivedRequest request)
		{
			Logger.DoLog("Starting DisplayServiceCallback.ConfirmationReceived({0})", request);

			var response = new ConfirmationReceivedResponse();

			try
			{
				DisplayServiceClient receiver = null;
				var endpoint = string.Empty;

				var callbackContext = OperationContext.Current;
				if (callbackContext != null)
				{
					// The local address identifies which callback host received the call, and it
					// is the key used to find the owning client.
					endpoint = callbackContext.Channel.LocalAddress.ToString();
					receiver = ClientManager.GetClientReceiverInstance(endpoint);
				}

				// With no operation context the endpoint stays empty; either way, an unmatched
				// call only logs a warning and still returns an empty response.
				if (receiver == null)
				{
					Logger.DoLog(Logger.LogLevel.Warn, "Endpoint '{0}' for callback service was not found .", endpoint);
				}
				else
				{
					receiver.FireConfirmationReceivedEvent(request);
				}
			}
			catch (Exception ex)
			{
				Logger.DoLog("DisplayServiceCallback.ConfirmationReceived(): Got exception!", Logger.LogLevel.Warn, ex);
			}
			finally
			{
				Logger.DoLog("Leaving DisplayServiceCallback.ConfirmationReceived({0}) retuned {1}", request, response);
			}

			return response;
		}

		public PingResponse Ping(PingRequest request)
		{
			Logger.DoLog("Starting DisplayServiceCallback.Ping({0})", request);

			var response = new PingResponse();

			try
			{
				response.ProcessId = Process.GetCurrentProcess().Id;
			}
			catch (Exception ex)
			{
				Logger.DoLog("IDisplayServiceCallback.Ping(): Got exception!", Logger.LogLevel.Warn, ex);
			}
			finally
			{
				Logger.DoLog("Leaving DisplayServiceCallback.Ping({0}) retuned {1}", request, response);
			}

			return response;
		}
		#endregion
	}
}
