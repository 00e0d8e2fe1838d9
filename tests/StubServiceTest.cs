/*
 * Opens a new DisplayServiceStub for each test, set up with six viewer paths on a fixed port. It
 * keeps every client made through Track, and on Dispose disposes those clients before aborting the
 * host. Base constructors run first, so the host is open before a derived test's constructor
 * builds its client. The static helpers send a standard message and turn delivery details into
 * viewer paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Cyretix.As.Oib.DisplayService.Contracts.Data;
using Cyretix.As.Oib.DisplayService.Contracts.Data.Types;
using Cyretix.As.Oib.DisplayService.Contracts.Messages;
using Cyretix.As.Oib.DisplayService.Proxy.Architecture.Objects;
using Cyretix.As.Oib.DisplayService.Stub;
using Xunit;

// The clients share process-wide state (the channel cache, ClientManager, the port settings).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyretix.As.Oib.DisplayService.Proxy.Tests
{
    /// <summary>
    /// Hosts a fresh stand-in Display Service on this machine for each test, on the port that
    /// App.config names, and disposes the clients the test made.
    /// </summary>
    public abstract class StubServiceTest : IDisposable
    {
        protected const int ServicePort = 18406;
        /// <summary>
        /// Passed to each client as its callback port, next to the service port.
        /// </summary>
        protected const int CallbackPort = 18407;

        /// <summary>
        /// Line3 is absent, so any path under it is unknown to the stub.
        /// </summary>
        protected static readonly string[] Viewers =
            {"Line1", "Line1/Station1", "Line1/Station2", "Line1/Station3", "Line2", "Line2/Station1"};

        protected readonly DisplayServiceStub Stub = new DisplayServiceStub(Viewers);
        protected ServiceHost Host;
        private readonly List<DisplayServiceClient> _clients = new List<DisplayServiceClient>();

        protected StubServiceTest()
        {
            Host = Stub.Open(ServicePort);
        }

        public void Dispose()
        {
            _clients.ForEach(client => client.Dispose());
            // Clients are disposed first, while the stub can still be reached; the host is aborted
            // after that.
            Host.Abort();
        }

        protected DisplayServiceClient Track(DisplayServiceClient client)
        {
            // Turns MarshalEventsToSessionCreatorThread off before the client is kept for
            // disposal.
            client.MarshalEventsToSessionCreatorThread = false;
            _clients.Add(client);
            return client;
        }

        /// <summary>
        /// The defaults are the ones most tests need: unregister on dispose and a bandwidth of 10.
        /// A test can pass other values.
        /// </summary>
        protected DisplayServiceClient NewClient(bool unregisterOnDispose = true, int bandWidth = 10)
        {
            return Track(new DisplayServiceClient("localhost", ServicePort, "Tests", CallbackPort, Guid.Empty, false,
                                                  bandWidth, unregisterOnDispose));
        }

        /// <summary>
        /// Sends a Warning at priority 50 to Line1/Station1 and returns only the new message's
        /// GUID, for tests that update or query it.
        /// </summary>
        protected static string Send(DisplayServiceClient client, string text = "Feeder empty", bool callback = false)
        {
            return client.SendMessageByStationPath("Line1/Station1", text, null, AcknowledgementType.OkAcknowledge,
                                                   callback, 50, SeverityLevel.Warning).MessageGUID;
        }

        protected static ViewerRegistration Viewer(string path)
        {
            return new ViewerRegistration {ViewerPath = path};
        }

        protected static string[] Paths(SendMessageResponse response)
        {
            return Paths(response.DeliveryDetails);
        }

        /// <summary>
        /// Keeps the order of the delivery details, so tests can compare the result against an
        /// expected array.
        /// </summary>
        protected static string[] Paths(List<MessageDeliveryDetails> deliveries)
        {
            return deliveries.Select(delivery => delivery.Viewer.ViewerPath).ToArray();
        }
    }
}
