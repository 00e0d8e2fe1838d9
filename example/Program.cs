/*
 * Runs a console walk-through of the Display Service client: it lists the viewers, sends one
 * message to a station path and one to every station of a line, updates the line message and
 * prints the states. It then waits for a confirmation and revokes the line message. The
 * confirmation handler and the main thread share one ManualResetEvent, so the wait ends when a
 * confirmation arrives or when the time runs out. All calls sit inside a using block, so the
 * client is disposed after the revoke, and also if any call throws.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Cyretix.As.Oib.DisplayService.Contracts.Data;
using Cyretix.As.Oib.DisplayService.Contracts.Data.Types;
using Cyretix.As.Oib.DisplayService.Proxy.Architecture.Objects;

#endregion Using Directives

namespace Cyretix.As.Oib.DisplayService.Example
{
    /// <summary>
    /// Registers with the Display Service named in App.config, shows two messages, updates one,
    /// waits for a confirmation typed at the service, revokes the other and leaves.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The first argument is the wait in seconds, and without one it is 60. int.Parse
            // throws on an argument such as "abc" before any client is created.
            var waitSeconds = args.Length > 0 ? int.Parse(args[0]) : 60;
            // Starts unset. It is set from whichever thread raises ConfirmationReceived and is
            // waited on by the main thread below.
            var confirmed = new ManualResetEvent(false);
            Console.WriteLine("Example process id: {0}", Process.GetCurrentProcess().Id);

            using (var client = new DisplayServiceClient())
            {
                // The handlers below only write to the console and set an event, so they do not
                // depend on the thread they are called on.
                client.MarshalEventsToSessionCreatorThread = false;
                client.ServiceUnreachable += (endpoint, comment) => Console.WriteLine("Service unreachable: {0}", endpoint);
                client.ServiceConnected += (endpoint, comment) => Console.WriteLine("Service connected: {0} ({1})", endpoint, comment);
                // The handler does not check MessageGUID, so a confirmation of any message of this
                // client ends the wait.
                client.ConfirmationReceived += request =>
                {
                    Console.WriteLine("Confirmation received: message {0}, answer {1}", request.MessageGUID, request.AnswerText);
                    confirmed.Set();
                };
                Console.WriteLine("Registered as {0}, callback at {1}, service {2} alive: {3}",
                                  client.ClientRegistrationId, client.CallbackAddress, client.ServiceEndpoint, client.IsServiceAlive);

                Console.WriteLine("Viewers: {0}", string.Join(", ", client.GetAllViewerRegistrations().Select(v => v.ViewerPath)));

                var station = client.SendMessageByStationPath("Line1/Station1", "Feeder empty at track 3", "Refill the feeder.",
                                                              AcknowledgementType.OkAcknowledge, true, 50, SeverityLevel.Warning);
                Print("Sent by station path", station.MessageGUID, station.DeliveryDetails);
                var line = client.SendMessageByLinePathAllStations("Line1", "Shift change at 14:00", null,
                                                                   AcknowledgementType.OkNotAcknowledge, false, 10, SeverityLevel.Information);
                Print("Sent to all stations of Line1", line.MessageGUID, line.DeliveryDetails);

                // UpdateMessage returns a delivery list, which is printed the same way as a
                // send's.
                Print("Updated", line.MessageGUID, client.UpdateMessage(line.MessageGUID, "Shift change at 14:30"));
                foreach (var state in client.GetMessagesStates())
                {
                    Console.WriteLine("State of {0}: {1} ({2})", state.MessageGUID, state.State, state.MessageText);
                }

                Console.WriteLine("Waiting up to {0} s for a confirmation; type at the service: confirm {1} OK", waitSeconds, station.MessageGUID);
                // WaitOne returns true if the handler set the event within waitSeconds and false
                // on timeout. Either way the run goes on to the revoke.
                Console.WriteLine(confirmed.WaitOne(TimeSpan.FromSeconds(waitSeconds)) ? "Confirmed." : "No confirmation came.");
                // Only the line message is revoked. The station message is left as it is.
                Console.WriteLine("Revoked {0}: {1}", line.MessageGUID, client.RevokeMessage(line.MessageGUID));
            }

            // Reached only after the using block has disposed the client.
            Console.WriteLine("Disposed the client.");
        }

        /// <summary>
        /// Joins the viewer paths of the deliveries with commas, e.g. "Line1/Station1,
        /// Line1/Station2".
        /// </summary>
        private static void Print(string what, string messageGuid, List<MessageDeliveryDetails> deliveries)
        {
            Console.WriteLine("{0}: message {1} on {2}", what, messageGuid, string.Join(", ", deliveries.Select(d => d.Viewer.ViewerPath)));
        }
    }
}
