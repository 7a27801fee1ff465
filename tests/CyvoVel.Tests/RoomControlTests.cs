using DeviceStandIn;
using ObviFen;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace CyvoVel.Tests
{
    /// <summary>
    /// Run apart from the device tests, whose blocking waits hold the thread pool and can push the
    /// 1 s connect past its limit.
    /// </summary>
    [Collection("Device stand-in")]
    public class RoomControlTests
    {
        [Fact]
        public async Task GreetingAndRebootAreAnsweredAndRaised()
        {
            using (RoomControllerStandIn controller = new RoomControllerStandIn())
            {
                RoomControl room = new RoomControl();
                List<Dictionary<string, string>> raised = new List<Dictionary<string, string>>();
                // RoomResponse is raised once per command with the same values the call returns.
                room.RoomResponse += (s, e) => raised.Add(e.Value);

                Dictionary<string, string> greeting = await room.SendRoomCommand(controller.EndPoint, RoomControl.ControlType.MonitorGreeting,
                    new Dictionary<string, string> { { "LogId", "41" }, { "Name", "Ada" } });
                Dictionary<string, string> reboot = await room.SendRoomCommand(controller.EndPoint, RoomControl.ControlType.MonitorReboot,
                    new Dictionary<string, string> { { "LogId", "42" } });

                // The reply carries RESPONSE, echoes Type and LogId, and adds the controller's
                // IpAddress and State.
                Assert.Equal(("OK", "greeting", "41", "127.0.0.1", "done"), (greeting["RESPONSE"], greeting["Type"], greeting["LogId"], greeting["IpAddress"], greeting["State"]));
                Assert.Equal(("OK", "reboot", "42"), (reboot["RESPONSE"], reboot["Type"], reboot["LogId"]));
                Assert.Equal(new[] { greeting, reboot }, raised);
                // The greeting text is built from Name: "Ada" gives "Welcome Ada".
                Assert.Contains("<content>Welcome Ada</content>", controller.Received[0]);
            }
        }

        [Fact]
        public async Task MissingRequiredValueThrowsBeforeSending()
        {
            using (RoomControllerStandIn controller = new RoomControllerStandIn())
            {
                RoomControl room = new RoomControl();
                // An empty Name counts as missing, the same as an absent key.
                await Assert.ThrowsAsync<Exception>(() => room.SendRoomCommand(controller.EndPoint, RoomControl.ControlType.MonitorGreeting,
                    new Dictionary<string, string> { { "LogId", "1" }, { "Name", "" } }));
                // TemperatureChange needs more values than LogId alone.
                await Assert.ThrowsAsync<Exception>(() => room.SendRoomCommand(controller.EndPoint, RoomControl.ControlType.TemperatureChange,
                    new Dictionary<string, string> { { "LogId", "1" } }));
                // This gives a wrongly sent command time to arrive before checking that nothing
                // was received.
                await Task.Delay(200);
                Assert.Empty(controller.Received);
            }
        }

        /// <summary>
        /// A controller that answers every command with the given text, or not at all when null.
        /// </summary>
        private static async Task<Dictionary<string, string>> SendToController(string answer)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task serve = Task.Run(async () =>
            {
                using (TcpClient client = await listener.AcceptTcpClientAsync())
                {
                    // The command is read once and not checked; only the answer matters here.
                    await client.GetStream().ReadAsync(new byte[1024], 0, 1024);
                    if (answer != null) await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes(answer));
                    // Holding the connection 4 s means a null answer looks like no reply rather
                    // than a closed connection.
                    await Task.Delay(4000);
                }
            });
            try
            {
                return await new RoomControl().SendRoomCommand((IPEndPoint)listener.LocalEndpoint, RoomControl.ControlType.MonitorReset,
                    new Dictionary<string, string> { { "LogId", "7" } });
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task ReplyWithoutDeclarationIsReadAndBadOrSilentOnesGiveErrors()
        {
            // The reply has no XML declaration and ends in a newline, and it still parses.
            // Lower-case elements come back under capitalised keys such as Type and State.
            Dictionary<string, string> plain = await SendToController("<concierge><control><monitor><type>reset</type><logId>7</logId><ipAddress>127.0.0.1</ipAddress><state>done</state></monitor></control></concierge>\n");
            Assert.Equal(("OK", "reset", "done"), (plain["RESPONSE"], plain["Type"], plain["State"]));

            // This is well-formed XML with the wrong root, so the error is BAD FORMAT rather than
            // no reply.
            Dictionary<string, string> bad = await SendToController("<reply>what</reply>\n");
            Assert.Equal(("ERROR", "BAD FORMAT"), (bad["RESPONSE"], bad["MESSAGE"]));

            // Even with no reply, IpAddress is filled in from the endpoint.
            Dictionary<string, string> silent = await SendToController(null);
            Assert.Equal("ERROR", silent["RESPONSE"]);
            Assert.Equal("127.0.0.1", silent["IpAddress"]);
        }
    }
}
