/*
 * Exercises DisplayServiceClient end to end over net.tcp against DisplayServiceStub, held in Stub
 * and listening through Host. Tests call one client job and check the result through the client's
 * return values and events, or from the service side through PingClients and Confirm. PingClients
 * is the main probe: it calls every registered callback. A live callback gives back this process's
 * id, a removed registration is missing from the result, and a registration whose callback host
 * stopped gives an exception text. Tests that abort Host reopen it on ServicePort with Stub.Open.
 * That creates a new ServiceHost over the same stub instance, so the registrations and messages
 * made earlier stay in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Cyretix.As.Oib.DisplayService.Contracts.Data.Types;
using Cyretix.As.Oib.DisplayService.Contracts.Messages;
using Cyretix.As.Oib.DisplayService.Proxy.Architecture.Objects;
using Xunit;

namespace Cyretix.As.Oib.DisplayService.Proxy.Tests
{
    /// <summary>
    /// One test a job of the client, against the stand-in service.
    /// </summary>
    public class DisplayServiceClientTests : StubServiceTest
    {
        /// <summary>
        /// The callback hosts of the clients made here run in this process, so a PingClients answer
        /// equal to this id shows that the registration's callback is live.
        /// </summary>
        private static readonly string ProcessId = Process.GetCurrentProcess().Id.ToString();

        [Fact]
        public void Register_WithTheAppConfigSettings()
        {
            var client = Track(new DisplayServiceClient());

            // This is the same address form that DisplayServiceStub.Open listens at, so
            // registration can only succeed if the configured port matches the port the stub was
            // opened on.
            Assert.Equal("net.tcp://" + Environment.MachineName + ":18406/Cyretix.As.OIB.DisplayService", client.ServiceEndpoint);
            Assert.StartsWith("net.tcp://" + Environment.MachineName + ":18407/Tests/", client.CallbackAddress);
            // PingClients is keyed by registration id, so this line checks both that the
            // registration arrived and that its callback answers.
            Assert.Equal(ProcessId, Stub.PingClients()[client.ClientRegistrationId]);
        }

        [Fact]
        public void Register_UnderAnExistingId_MovesTheRegistrationToTheNewCallback()
        {
            var first = NewClient(false);
            // The false argument keeps the registration in the stub on Dispose (see the Dispose
            // test below), while the first client's callback host goes away.
            first.Dispose();

            // The stub stores a non-empty id under _clients[id], so this overwrites the old entry
            // and its callback address instead of adding a second one.
            var second = Track(new DisplayServiceClient(first.ClientRegistrationId));

            Assert.Equal(first.ClientRegistrationId, second.ClientRegistrationId);
            // Single fails if two registrations exist, and this process's id shows the entry now
            // points at the new, live callback.
            Assert.Equal(ProcessId, Stub.PingClients().Single().Value);
        }

        [Fact]
        public void Register_WithNoService_ThrowsAndLeavesNoCallbackHost()
        {
            // Nothing listens on ServicePort + 3, so the constructor must fail with a socket
            // error.
            Assert.ThrowsAny<SocketException>(
                () => new DisplayServiceClient("localhost", ServicePort + 3, "Tests", CallbackPort, Guid.Empty, false, 0, true));

            // Registering another client afterwards is how the test checks that the failed
            // constructor left no callback host behind.
            Assert.NotNull(NewClient(bandWidth: 0));
        }

        [Fact]
        public void Register_OnATakenCallbackPort_TakesTheNextPort()
        {
            NewClient();

            // The first client holds callback port 18407, so the second must move one port up, to
            // 18408.
            Assert.StartsWith("net.tcp://" + Environment.MachineName + ":18408/", NewClient().CallbackAddress);
        }

        [Fact]
        public void GetAllViewerRegistrations_ListsTheServicesViewers()
        {
            // The stub returns its trimmed, non-empty viewer lines in file order, so the client
            // must keep that order and neither add nor drop entries.
            Assert.Equal(Viewers, NewClient().GetAllViewerRegistrations().Select(viewer => viewer.ViewerPath));
        }

        [Fact]
        public void SendMessageExplicit_ShowsOnTheKnownViewersGiven()
        {
            var client = NewClient();

            var toList = client.SendMessageExplicit(new List<Contracts.Data.ViewerRegistration> {Viewer("Line2/Station1"), Viewer("Line9"), Viewer("Line1")},
                                                    "Break", null, AcknowledgementType.OkNotAcknowledge, false, 1, SeverityLevel.Hint);
            var toOne = client.SendMessageExplicit(Viewer("Line1/Station2"), "Break", null,
                                                   AcknowledgementType.OkNotAcknowledge, false, 1, SeverityLevel.Hint);

            // The stub's ViewerRegistrations case filters its own viewer list. So Line9, which it
            // does not know, is dropped, and the order follows the viewer list rather than the
            // request, giving Line1 before Line2/Station1.
            Assert.Equal(new[] {"Line1", "Line2/Station1"}, Paths(toList));
            Assert.Equal(new[] {"Line1/Station2"}, Paths(toOne));
            // Each send gets a new Guid from the stub, even with identical content.
            Assert.NotEqual(toList.MessageGUID, toOne.MessageGUID);
        }

        [Fact]
        public void SendMessageByStationPath_ShowsOnThatStation()
        {
            var client = NewClient();

            var plain = client.SendMessageByStationPath("Line1/Station3", "Jam", null, AcknowledgementType.OkAcknowledge,
                                                        false, 5, SeverityLevel.Error);
            var typed = client.SendMessageByStationPath("Line2/Station1", 4, "Jam", null, AcknowledgementType.OkAcknowledge,
                                                        false, 5, SeverityLevel.Error, null, null, -1, false);

            Assert.Equal(new[] {"Line1/Station3"}, Paths(plain));
            // The longer overload reaches the same StationPath case, which matches only the viewer
            // equal to the path.
            Assert.Equal(new[] {"Line2/Station1"}, Paths(typed));
        }

        [Fact]
        public void SendMessageByLinePath_ShowsOnTheFirstStationAllStationsOrTheLineControl()
        {
            var client = NewClient();

            var first = client.SendMessageByLinePathFirstStation("Line1", "Start", null, AcknowledgementType.OkAcknowledge,
                                                                 false, 5, SeverityLevel.Information);
            var all = client.SendMessageByLinePathAllStations("Line1", "Stop", null, AcknowledgementType.OkAcknowledge,
                                                              false, 5, SeverityLevel.Information, null, null, -1, false, true);
            var none = client.SendMessageByLinePathNoStations("Line2", "Setup", null, AcknowledgementType.OkAcknowledge,
                                                              false, 5, SeverityLevel.Information, null, null, -1, false);

            // The stub's LinePathFirstStation case takes the first viewer starting with "Line1/"
            // in viewer order.
            Assert.Equal(new[] {"Line1/Station1"}, Paths(first));
            // The leading Line1 is the line-control viewer. The stub adds it only when
            // SendToLineControlViewerAsWell is set, and always ahead of the stations.
            Assert.Equal(new[] {"Line1", "Line1/Station1", "Line1/Station2", "Line1/Station3"}, Paths(all));
            // The LinePathNoStations case selects no stations but always adds the line-control
            // viewer, so Line2 is returned alone.
            Assert.Equal(new[] {"Line2"}, Paths(none));
        }

        [Fact]
        public void GetMessageStates_ListsTheClientsMessagesOrTheOneAskedFor()
        {
            var client = NewClient();
            var first = Send(client, "First");
            var second = Send(client, "Second");
            // This message belongs to another registration, and the stub's filter on
            // ClientRegistration.ClientGUID must keep it out of client's list.
            Send(NewClient());

            // Both sides are sorted because the stub lists its dictionary values in no defined
            // order.
            Assert.Equal(new[] {first, second}.OrderBy(id => id),
                         client.GetMessagesStates().Select(state => state.MessageGUID).OrderBy(id => id));
            var one = client.GetMessageStates(second);
            Assert.Equal("Second", one.MessageText);
            Assert.Equal("Shown", one.State);
            // The stub answers an unknown id with an empty list, and the client must turn that
            // into null.
            Assert.Null(client.GetMessageStates(Guid.NewGuid().ToString()));
        }

        [Fact]
        public void UpdateMessage_ChangesTheGivenFieldsAndReturnsTheViewers()
        {
            var client = NewClient();
            var id = Send(client, "Old");

            // The stub rebuilds the delivery details from the viewers stored at send time, so an
            // update reports the same single station.
            Assert.Equal(new[] {"Line1/Station1"}, Paths(client.UpdateMessage(id, "New")));
            // A null text and SeverityLevel.NoSet tell the stub to keep those fields, so the text
            // set by the previous update must survive this call.
            client.UpdateMessageEx(id, null, "More", true, 80, SeverityLevel.NoSet);

            Assert.Equal("New", client.GetMessageStates(id).MessageText);
        }

        [Fact]
        public void RevokeMessage_RevokesOnce()
        {
            var client = NewClient();
            var id = Send(client);

            Assert.True(client.RevokeMessage(id));
            Assert.Equal("Revoked", client.GetMessageStates(id).State);
            // After the first revoke the stub keeps the message with state Revoked, so a second
            // revoke finds it already revoked and returns false.
            Assert.False(client.RevokeMessage(id));
        }

        [Fact]
        public void ConfirmationReceived_FiresOnTheSendingClientOnly()
        {
            var sender = NewClient();
            var bystander = NewClient();
            ConfirmationReceivedRequest received = null, misrouted = null;
            sender.ConfirmationReceived += request => received = request;
            bystander.ConfirmationReceived += request => misrouted = request;
            // callback: true matters here: the stub only looks up and calls the sender's callback
            // when CallbackRequest is set.
            var id = Send(sender, callback: true);

            // Confirm makes a request-reply call to the sender's callback and returns afterwards,
            // so the asserts below run without waiting. The test relies on the event being raised
            // within that call.
            Stub.Confirm(id, "Done");

            Assert.Equal(id, received.MessageGUID);
            Assert.Equal("Done", received.AnswerText);
            // The stub picks the callback by the ClientGUID stored with the message, so the other
            // client must never hear of the confirmation.
            Assert.Null(misrouted);
            Assert.Equal("Confirmed", sender.GetMessageStates(id).State);
        }

        [Fact]
        public void CallbackPing_AnswersWithTheClientsProcessId()
        {
            var client = NewClient();

            // The stub opens a fresh channel to each callback for every ping and aborts it
            // afterwards.
            Assert.Equal(ProcessId, Stub.PingClients()[client.ClientRegistrationId]);
        }

        [Fact]
        public void CheckAlive_ReportsTheServiceGoingAndComingBack()
        {
            var client = NewClient();
            var unreachable = new ManualResetEvent(false);
            var connected = new ManualResetEvent(false);
            client.ServiceUnreachable += (endpoint, comment) => unreachable.Set();
            client.ServiceConnected += (endpoint, comment) => connected.Set();

            // Aborting the host closes the listener at once, so the next CheckAlive cannot reach
            // the service.
            Host.Abort();
            Assert.False(client.CheckAlive());
            // The event is awaited for up to ten seconds rather than checked directly, which
            // allows it to be raised on another thread.
            Assert.True(unreachable.WaitOne(TimeSpan.FromSeconds(10)));

            // Host is reassigned so that the field refers to the reopened listener instead of the
            // aborted one.
            Host = Stub.Open(ServicePort);
            Assert.True(client.CheckAlive());
            Assert.True(connected.WaitOne(TimeSpan.FromSeconds(10)));
            Assert.True(client.IsServiceAlive);
        }

        [Fact]
        public void UnregisterClient_LeavesTheServiceAndStopsTheCallbackHost()
        {
            var client = NewClient(bandWidth: 0);

            client.UnregisterClient();

            // The stub removes the entry on a parsable, known ClientGUID, so the id must be gone
            // from the ping results.
            Assert.False(Stub.PingClients().ContainsKey(client.ClientRegistrationId));
            // A further registration succeeding is how the test checks that the callback host was
            // stopped.
            Assert.NotNull(NewClient(bandWidth: 0));
        }

        [Fact]
        public void Dispose_UnregistersUnlessToldToKeepTheRegistration()
        {
            var keeps = NewClient(false);
            var leaves = NewClient();

            keeps.Dispose();
            leaves.Dispose();

            var registered = Stub.PingClients();
            Assert.False(registered.ContainsKey(leaves.ClientRegistrationId));
            // The kept registration is still pinged but its callback host is gone, so the answer
            // is an exception text rather than this process's id.
            Assert.NotEqual(ProcessId, registered[keeps.ClientRegistrationId]);
            Assert.NotNull(NewClient(bandWidth: 0));
        }

        [Fact]
        public void WithTheServiceStopped_DisposeStillStopsTheCallbackHostAndTheTimer()
        {
            var client = NewClient(bandWidth: 0);
            var connected = new ManualResetEvent(false);
            Host.Abort();
            Assert.False(client.CheckAlive());
            // The handler is attached only after the service went down, so any later raise could
            // only come from a check that ran after Dispose.
            client.ServiceConnected += (endpoint, comment) => connected.Set();

            client.Dispose();

            Host = Stub.Open(ServicePort);
            // With the service back, a ServiceConnected within three seconds would mean the
            // periodic check still runs after Dispose.
            Assert.False(connected.WaitOne(TimeSpan.FromSeconds(3)));
            Assert.NotNull(NewClient(bandWidth: 0));
        }

        [Fact]
        public void WithTheServiceStopped_UnregisterClientThrowsButStopsTheCallbackHost()
        {
            var client = NewClient(bandWidth: 0);
            Host.Abort();

            // Unregistering needs the service, so the call must throw. The registration succeeding
            // afterwards shows the callback host was stopped anyway.
            Assert.ThrowsAny<Exception>(() => client.UnregisterClient());

            Host = Stub.Open(ServicePort);
            Assert.NotNull(NewClient(bandWidth: 0));
        }
    }
}
