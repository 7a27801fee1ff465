using CyvoVel.Auto_Provisioning;
using CyvoVel.Auto_Provisioning.Smart;
using ObviFen;
using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using static ObviFen.DnakeHeartbeat;
using StandIn = DeviceStandIn.DeviceStandIn;

namespace CyvoVel.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another. These tests share the static discovery
    /// target and ports, so they must not overlap.
    /// </summary>
    [Collection("Device stand-in")]
    public class PushTests
    {
        /// <summary>
        /// Sends a message as the provisioning window does, then runs a new search.
        /// </summary>
        private static Device[] SendThenSearch(StandIn standIn, XElement message)
        {
            // DiscoveryTarget is static, so every request after this goes to this endpoint until
            // it is set again.
            DnakeHeartbeat.DiscoveryTarget = standIn.EndPoint;
            DnakeHeartbeat request = new DnakeHeartbeat();
            request.SendUdpRequest(TimeSpan.FromMilliseconds(100), DnakeHeartbeat.SoltedexDiscoveryPort, message.ToString(SaveOptions.DisableFormatting), false);
            // The request holds the search port until its timer stops it.
            SpinWait.SpinUntil(() => request._BroadcastState == BroadcastState.Stopped, TimeSpan.FromSeconds(5));
            // This adds a short margin after Stopped so the port is free before Search binds it.
            Thread.Sleep(100);
            return DiscoveryTests.Search(standIn, DiscoveryType.Soltedex, 2).devices.ToArray();
        }

        [Fact]
        public void PushedSettingsShowInTheNextDiscovery()
        {
            // ProvisionListItems is static and the tests below change it, so each test starts from
            // a fresh sample project.
            GlobalVariables.ProvisionListItems = ProvisioningProjectTests.SampleProject();
            using (StandIn standIn = new StandIn(DiscoveryTests.SampleDevices()))
            {
                ScreenLocalSettings screen = GlobalVariables.ProvisionListItems.ScreenSettings[0];
                Device found = SendThenSearch(standIn, ProvisionMessage.Provision(screen)).Single(d => d.MAC == "02:00:00:00:00:02");
                // The first screen has a fixed IP, so DHCP stays off and the IP is the one pushed.
                Assert.Equal((ProvisionState.Provisioned, "FLAT-101", false, "127.0.0.2"), (found.ProvisionState, found.ProvisionID, found.DHCP, found.IP.ToString()));
                Assert.Equal((1, 1, 3, 7), (found.Site, found.Building, found.Floor, found.Room));

                DoorLocalSettings door = GlobalVariables.ProvisionListItems.DoorSettings[0];
                // These are edited before building the message, so the new IP and PanelIndex are
                // what get sent. Discovery reports PanelIndex as DeviceIndex.
                door.Network.IP = "127.0.0.40";
                door.Intercom.PanelIndex = 4;
                Device panel = SendThenSearch(standIn, ProvisionMessage.Provision(door)).Single(d => d.MAC == "02:00:00:00:00:04");
                Assert.Equal((ProvisionState.Provisioned, "127.0.0.40", 4), (panel.ProvisionState, panel.IP.ToString(), panel.DeviceIndex));

                // Only the MAC is needed. Afterwards the device reports NotProvisioned with an
                // empty ID.
                Device cleared = SendThenSearch(standIn, ProvisionMessage.ClearProvisionID("02:00:00:00:00:02")).Single(d => d.MAC == "02:00:00:00:00:02");
                Assert.Equal((ProvisionState.NotProvisioned, ""), (cleared.ProvisionState, cleared.ProvisionID));
            }
        }

        [Fact]
        public void ProvisionGlobalSettingsComeFromTheRowsDeploymentProfile()
        {
            GlobalVariables.ProvisionListItems = ProvisioningProjectTests.SampleProject();
            // Screen 0 has no deployment profile and takes the root SiteID. Screen 1 uses profile
            // 1, whose SiteID is "TowerB".
            Assert.Equal("Harbour1", (string)ProvisionMessage.Provision(GlobalVariables.ProvisionListItems.ScreenSettings[0]).Element("global").Element("SiteID"));
            Assert.Equal("TowerB", (string)ProvisionMessage.Provision(GlobalVariables.ProvisionListItems.ScreenSettings[1]).Element("global").Element("SiteID"));

            // A row whose deployment profile was deleted takes the global settings, FCU values too.
            ScreenLocalSettings orphan = GlobalVariables.ProvisionListItems.ScreenSettings[1];
            // The sample only has profile 1, so 9 matches nothing.
            orphan.DeploymentProfileID = 9;
            GlobalVariables.ProvisionListItems.GlobalSettings.FcuServerIP = "10.0.0.3";
            Assert.Equal("10.0.0.3", new FCU(orphan, GlobalVariables.ProvisionListItems.ConfigurationProfile[0]).ServerIP);
        }

        [Fact]
        public void ConfigurationProfileReachesTheScreen()
        {
            GlobalVariables.ProvisionListItems = ProvisioningProjectTests.SampleProject();
            using (StandIn standIn = new StandIn(DiscoveryTests.SampleDevices()))
            {
                ScreenLocalSettings screen = GlobalVariables.ProvisionListItems.ScreenSettings[0];
                // ZoneType arrives as "bedroom", while Description keeps the room name given to
                // AddRoom.
                GlobalVariables.ProvisionListItems.ConfigurationProfile[0].SetRoomZoneType(2, Room.ZoneDescription.Bedroom);
                SendThenSearch(standIn, ProvisionMessage.Configuration(screen, GlobalVariables.ProvisionListItems.ConfigurationProfile[0]));

                // Received configurations are keyed by the MAC in colon form.
                XElement held = standIn.Configurations["02:00:00:00:00:02"];
                XElement bedroom = held.Element("room_2");
                Assert.Equal(("2", "Bedroom", "bedroom", "false"), ((string)bedroom.Element("ZoneID"), (string)bedroom.Element("Description"), (string)bedroom.Element("ZoneType"), (string)bedroom.Element("DefaultZone")));
                // Devices appear in the order they were added to the room.
                Assert.Equal(new[] { "Wall", "Window" }, bedroom.Elements().Where(e => e.Name.LocalName.StartsWith("device_")).Select(e => (string)e.Element("Description")));
                Assert.Equal("light", (string)held.Element("room_1").Element("device_1").Element("Type"));
                Assert.Equal("1", (string)held.Element("settings").Element("LightingCommsType"));
                // Screen 0 takes the root global settings, where EnableFcuControl is left unset,
                // and the message carries no fcu element.
                Assert.Null(held.Element("fcu"));
            }
        }
    }
}
