using ObviFen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;
using static ObviFen.DnakeHeartbeat;
using StandIn = DeviceStandIn.DeviceStandIn;

namespace CyvoVel.Tests
{
    /// <summary>
    /// Tests that bind the program's search ports share this collection, so they run one at a time.
    /// </summary>
    [CollectionDefinition("Device stand-in", DisableParallelization = true)]
    public class DeviceStandInCollection { }

    [Collection("Device stand-in")]
    public class DiscoveryTests
    {
        /// <summary>
        /// Reads devices.json from the build output folder, so the file must be copied there.
        /// </summary>
        internal static List<JsonObject> SampleDevices() => StandIn.LoadDevices(Path.Combine(AppContext.BaseDirectory, "devices.json"));

        /// <summary>
        /// Runs one search against the stand-in as the program does, and waits for it to stop.
        /// </summary>
        internal static (List<Device> devices, List<BroadcastState> states) Search(StandIn standIn, DiscoveryType type, int seconds = 3)
        {
            // Static target, which is why these tests must not run in parallel.
            DnakeHeartbeat.DiscoveryTarget = standIn.EndPoint;
            DnakeHeartbeat search = new DnakeHeartbeat();
            List<BroadcastState> states = new List<BroadcastState>();
            List<Device> received = new List<Device>();
            search.BroadcastStateChanged += (s, e) => { lock (states) states.Add(e.BroadcastState); };
            search.BroadcastDeviceReceived += (s, e) => { lock (received) received.Add(e.Device); };
            search.SearchForDevices(TimeSpan.FromSeconds(seconds), type, true);
            // Waits up to eight seconds past the search time. A search that never stops is only
            // caught by the assertions that follow.
            SpinWait.SpinUntil(() => { lock (states) return states.Contains(BroadcastState.Stopped); }, TimeSpan.FromSeconds(seconds + 5));
            // Every device raised by the event must also be in DeviceDiscovery, in the same order.
            Assert.Equal(received.Select(d => d.MAC), search.DeviceDiscovery.Select(d => d.MAC));
            return (search.DeviceDiscovery, states);
        }

        [Fact]
        public void SearchFindsEveryDeviceOnceWithItsFields()
        {
            using (StandIn standIn = new StandIn(SampleDevices()))
            {
                var (devices, states) = Search(standIn, DiscoveryType.Soltedex);

                // On loopback a reply can come before Started is set after the first send; the
                // repeated requests then bring the state back to Searching.
                Assert.Equal(new[] { BroadcastState.Started, BroadcastState.Searching, BroadcastState.Stopped }, states.SkipWhile(s => s != BroadcastState.Started).Distinct());
                // Each of the five replying devices appears exactly once, despite the repeated
                // requests.
                Assert.Equal(5, devices.Count);
                Device screen = devices.Single(d => d.MAC == "02:00:00:00:00:03");
                Assert.Equal((DeviceType.SmartScreen, 1, 1, 1, 2, 1), (screen.Type, screen.Site, screen.Building, screen.Floor, screen.Room, screen.DeviceIndex));
                Assert.Equal((false, "127.0.0.3", "255.0.0.0", "127.0.0.1"), (screen.DHCP, screen.IP.ToString(), screen.Mask.ToString(), screen.Gateway.ToString()));
                Assert.Equal((ProvisionState.Provisioned, "PROV-A", "S10", "1.7.3_r12"), (screen.ProvisionState, screen.ProvisionID, screen.Model, screen.Firmware));
                Assert.Equal(new DateTime(2026, 5, 1), screen.BuildDate);
                Assert.Equal(PanelType.Building, devices.Single(d => d.MAC == "02:00:00:00:00:04").PanelMode);
                Assert.Equal(PanelType.Global, devices.Single(d => d.MAC == "02:00:00:00:00:05").PanelMode);
                Device local = devices.Single(d => d.MAC == "02:00:00:00:00:06");
                Assert.Equal((PanelType.Local, 3, 1, 1, 1, 3), (local.PanelMode.Value, local.DeviceIndex, local.Site, local.Building, local.Floor, local.Room));
                Assert.True(devices.Single(d => d.MAC == "02:00:00:00:00:02").DHCP);
            }
        }

        [Fact]
        public void LegacySearchFindsLegacyDevices()
        {
            using (StandIn standIn = new StandIn(SampleDevices()))
            {
                // A Dnake search must return only the legacy device and none of the others.
                Device legacy = Assert.Single(Search(standIn, DiscoveryType.Dnake, 2).devices);
                Assert.Equal(("02:00:00:00:00:07", "127.0.0.7", DeviceType.SmartScreen), (legacy.MAC, legacy.IP.ToString(), legacy.Type));
            }
        }

        [Fact]
        public void SearchOnABusyPortEndsFailedWithoutThrowing()
        {
            // Holding the discovery port makes the search end Failed as soon as the call returns,
            // without an exception.
            using (new System.Net.Sockets.UdpClient(SoltedexDiscoveryPort))
            {
                DnakeHeartbeat search = new DnakeHeartbeat();
                search.SearchForDevices(TimeSpan.FromSeconds(3), DiscoveryType.Soltedex, true);
                Assert.Equal(BroadcastState.Failed, search._BroadcastState);
            }
        }

        [Fact]
        public void ReplyHoldingTwoDevicesAddsBoth()
        {
            List<JsonObject> devices = SampleDevices();
            // Two device elements in one datagram must each become a device.
            string reply = "<?xml version=\"1.0\" ?>\n<discovery>" + StandIn.ToXml("device", devices[0]) + StandIn.ToXml("device", devices[1]) + "</discovery>\n";
            using (System.Net.Sockets.UdpClient sender = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Requests go to a socket that never answers them, so the only reply is the one
                // sent below.
                DnakeHeartbeat.DiscoveryTarget = (IPEndPoint)sender.Client.LocalEndPoint;
                DnakeHeartbeat search = new DnakeHeartbeat();
                search.SearchForDevices(TimeSpan.FromSeconds(1), DiscoveryType.Soltedex, false);
                byte[] dgram = System.Text.Encoding.UTF8.GetBytes(reply);
                // Sent to the port the search listens on, while it is still running.
                sender.Send(dgram, dgram.Length, new IPEndPoint(IPAddress.Loopback, SoltedexDiscoveryPort));
                SpinWait.SpinUntil(() => search._BroadcastState == BroadcastState.Stopped, TimeSpan.FromSeconds(5));
                Assert.Equal(new[] { "02:00:00:00:00:02", "02:00:00:00:00:03" }, search.DeviceDiscovery.Select(d => d.MAC));
            }
        }

        [Fact]
        public void HeartbeatOfLineBreaksIsSkippedAndListeningGoesOn()
        {
            DnakeHeartbeat heartbeat = new DnakeHeartbeat();
            List<string> received = new List<string>();
            heartbeat.BroadcastReceived += (s, e) => { lock (received) received.Add(e.xml); };
            heartbeat.ListenForDevices(18420);
            try
            {
                using (System.Net.Sockets.UdpClient sender = new System.Net.Sockets.UdpClient())
                {
                    // The first datagram holds only line breaks. The listener must skip it and
                    // still raise the second.
                    foreach (string message in new[] { "\n\r\n", "<dhcp><event>lease</event><op>add</op><mac>02:00:00:00:00:09</mac></dhcp>\n" })
                    {
                        byte[] dgram = System.Text.Encoding.UTF8.GetBytes(message);
                        sender.Send(dgram, dgram.Length, new IPEndPoint(IPAddress.Loopback, 18420));
                    }
                }
                Assert.True(SpinWait.SpinUntil(() => { lock (received) return received.Count == 1; }, TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Stopping in finally releases port 18420 even when the assertion fails.
                heartbeat.StopListening();
            }
        }

        [Fact]
        public void ReplyWithoutMacAddsNoDeviceAndLaterRepliesArrive()
        {
            List<JsonObject> devices = SampleDevices();
            devices[0]["network"]["mac"] = "";
            using (StandIn standIn = new StandIn(devices))
            {
                var found = Search(standIn, DiscoveryType.Soltedex, 2).devices;
                Assert.Equal(4, found.Count);
                Assert.DoesNotContain(found, d => d.IP.Equals(IPAddress.Parse("127.0.0.2")));
            }
        }
    }
}
