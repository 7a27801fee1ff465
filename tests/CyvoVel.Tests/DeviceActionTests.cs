using CyvoVel.Hacker;
using ObviFen;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using StandIn = DeviceStandIn.DeviceStandIn;

namespace CyvoVel.Tests
{
    public class OrcAdbTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder, removed in
        /// Dispose.
        /// </summary>
        private readonly string _home = Directory.CreateTempSubdirectory("adb-stub").FullName;
        /// <summary>
        /// Walks up from the build output to find the adb stub script.
        /// </summary>
        private readonly OrcADB _adb = new OrcADB { AdbPath = FindUp("stubs/adb/adb") };

        public OrcAdbTests()
        {
            // The stub reads its folder from this process-wide variable.
            Environment.SetEnvironmentVariable("ADB_STUB_HOME", _home);
            Directory.CreateDirectory(Path.Combine(_home, "devices", "127.0.0.2"));
        }

        internal static string FindUp(string relative)
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, relative))) return Path.Combine(dir.FullName, relative);
            // Reaching the root without finding the file throws instead of returning a path.
            throw new FileNotFoundException(relative);
        }

        [Fact]
        public void ConnectPushAndPullThroughTheStandIn()
        {
            _adb.Connect("127.0.0.2:5555");
            Assert.Contains("connected to 127.0.0.2:5555\r\n", _adb.Output);

            string local = Path.Combine(_home, "upgradeservice");
            File.WriteAllBytes(local, new byte[] { 1, 2, 3, 250 });
            _adb.Push(local, "/var/bin/upgradeservice", "-s 127.0.0.2");
            string back = Path.Combine(_home, "back");
            _adb.Pull("/var/bin/upgradeservice", back, "-s 127.0.0.2");
            Assert.Contains("/var/bin/upgradeservice: 1 file pulled", _adb.Output);
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(back));

            _adb.Execute("input tap 10 20", "-s 127.0.0.2", false);
            _adb.Reboot(OrcADB.BootState.System, "-s 127.0.0.2");
            // commands.log lists shell commands in order. Rebooting to System sends "reboot" with
            // an empty target, hence the trailing space.
            Assert.Equal(new[] { "input tap 10 20", "reboot " }, File.ReadAllLines(Path.Combine(_home, "devices", "127.0.0.2", "commands.log")));
        }

        [Fact]
        public void UnknownDeviceGivesAdbsError()
        {
            _adb.Execute("screencap /sdcard/screen.png", "-s 127.0.0.9", false);
            Assert.Equal("adb: device '127.0.0.9' not found\r\n", _adb.Output);
            _adb.Connect("127.0.0.9:5555");
            Assert.DoesNotContain("connected to 127.0.0.9:5555\r\n", _adb.Output);
        }

        public void Dispose() => Directory.Delete(_home, true);
    }

    /// <summary>
    /// Shares the collection with the discovery tests because the same ports and the static
    /// DiscoveryTarget are used.
    /// </summary>
    [Collection("Device stand-in")]
    public class DeviceRequestTests
    {
        [Fact]
        public async Task TelnetRebootReachesTheDevice()
        {
            using (StandIn standIn = new StandIn(DiscoveryTests.SampleDevices()))
            {
                Assert.Equal(TelnetShell.Status.Successful, await TelnetShell.ConnectTelnet("127.0.0.3", 9900, TelnetShell.Command.Reboot));
                // The reboot reaches the StandIn asynchronously, so this polls for up to 3 s,
                // locking Reboots as the StandIn does.
                Assert.True(SpinWait.SpinUntil(() => { lock (standIn.Reboots) return standIn.Reboots.ContainsKey("02:00:00:00:00:03"); }, 3000));
                // Nothing on this address and port answers the telnet session.
                Assert.Equal(TelnetShell.Status.ConnectionError, await TelnetShell.ConnectTelnet("127.0.0.1", 9, TelnetShell.Command.Reboot));
            }
        }

        private static async Task<string> Call(long id, string address)
        {
            UdpRequest request = new UdpRequest { Host = "127.0.0.2", DnakeId = id, Name = "call_name", RequestType = "zrpc", Method = "call_start", MethodType = "call" };
            request.Data.Add("addr");
            request.Data.Add(address);
            List<string> raised = new List<string>();
            request.RaiseSuccessful += r => raised.Add("Successful");
            request.RaiseInvalidRequest += r => raised.Add("InvalidRequest");
            request.RaiseInvalidResponse += r => raised.Add("InvalidResponse");
            request.RaiseTimeOut += r => raised.Add("TimeOut");
            request.RaiseException += r => raised.Add("Exception");
            await request.Execute();
            // Exactly one of the five events must be raised per request.
            return Assert.Single(raised);
        }

        [Fact]
        public async Task CallStartIsAnsweredOrTimesOut()
        {
            using (StandIn standIn = new StandIn(DiscoveryTests.SampleDevices()))
            {
                // DiscoveryTarget is static and is not reset, so the call after disposal still
                // targets the closed StandIn.
                DnakeHeartbeat.DiscoveryTarget = standIn.EndPoint;
                Assert.Equal("Successful", await Call(1010101, "888:1010101"));
                Assert.Equal("InvalidRequest", await Call(1010101, "888:x"));
            }
            // With the StandIn gone, no reply arrives and the request times out.
            Assert.Equal("TimeOut", await Call(1010101, "888:1010101"));
        }
    }
}
