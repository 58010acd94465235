/*
 * Checks two in-memory registries of the library. ServiceManager keeps service hosts by name and
 * finds them by address or by request path. ServicePrinter keeps printer lists per client id. The
 * host test sets up one port that accepts and one that has just been closed, to show that path
 * lookup gives only hosts that accept a connection.
 */
using RENVILIN.eProgram.Settings;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Backend.Tests
{
    [Collection("Library")]
    public class ServiceHostTests
    {
        [Fact]
        public void HostsAreKeptAndFoundByPathWhenTheyAccept()
        {
            // Binding to port 0 and stopping at once yields a port the system assigned on which
            // nothing now listens.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            var closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // This listener stays open until finally, so hosts on its port accept connections.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                ServiceManager.Push("till", "127.0.0.1", port, new Dictionary<string, string> { { "Order/Create", "orders" } });
                // The host is pushed as a ready object with no paths, so only name and address
                // lookups can find it.
                ServiceManager.Push("office", new ServiceHost { ipaddress = "127.0.0.2", port = port });
                ServiceManager.Push("closed", "127.0.0.1", closedPort, new Dictionary<string, string> { { "Order/Create", "orders" }, { "Order/Refund", "orders" } });

                Assert.True(ServiceManager.ContainsKey("till"));
                // The closed host counts too: registering a host does not check that it can be
                // reached.
                Assert.Equal(3, ServiceManager.ListHost().Count);
                Assert.Equal(port, ServiceManager.Get("till").port);
                Assert.Same(ServiceManager.Get("office"), Assert.Single(ServiceManager.GetHostFromIpaddress("127.0.0.2")));
                // Path lookup ignores case, since order/create matches Order/Create. The closed
                // host, which registers the same path, is left out.
                Assert.Same(ServiceManager.Get("till"), Assert.Single(ServiceManager.GetHostFromPath("order/create")));
                Assert.Empty(ServiceManager.GetHostFromPath("Order/Cancel"));
                // Order/Refund is registered only on the closed host, so no host is found.
                Assert.Empty(ServiceManager.GetHostFromPath("Order/Refund"));

                Assert.True(ServiceManager.RemoveAt("till"));
                Assert.Null(ServiceManager.Get("till"));
                Assert.Empty(ServiceManager.GetHostFromPath("Order/Create"));
                Assert.True(ServiceManager.RemoveAt("office"));
                Assert.True(ServiceManager.RemoveAt("closed"));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void PrintersAreKeptPerClient()
        {
            ServicePrinter.Push("100001:01", new List<string> { "front" });
            ServicePrinter.Push("100001:02", new List<string> { "kitchen" });
            // A second push for 100001:01 must leave exactly front and label, with front not
            // doubled.
            ServicePrinter.Push("100001:01", new List<string> { "front", "label" });

            Assert.Equal(new[] { "front", "label" }, ServicePrinter.List()["100001:01"]);
            ServicePrinter.RemoveHost("100001:02");
            // RemoveHost drops only the client named and leaves the others.
            Assert.Equal(new[] { "100001:01" }, ServicePrinter.List().Keys);
        }
    }
}
