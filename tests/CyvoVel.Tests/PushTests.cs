using CyvoVel.Auto_Provisioning;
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
    [Collection("Device stand-in")]
    public class PushTests
    {
        /// <summary>
        /// Sends a message as the provisioning window does, then runs a new search.
        /// </summary>
        private static Device[] SendThenSearch(StandIn standIn, XElement message)
        {
            DnakeHeartbeat.DiscoveryTarget = standIn.EndPoint;
            new DnakeHeartbeat().SendUdpRequest(TimeSpan.FromMilliseconds(100), DnakeHeartbeat.SoltedexDiscoveryPort, message.ToString(SaveOptions.DisableFormatting), false);
            Thread.Sleep(400);
            return DiscoveryTests.Search(standIn, DiscoveryType.Soltedex, 2).devices.ToArray();
        }

        [Fact]
        public void PushedSettingsShowInTheNextDiscovery()
        {
            GlobalVariables.ProvisionListItems = ProvisioningProjectTests.SampleProject();
            using (StandIn standIn = new StandIn(DiscoveryTests.SampleDevices()))
            {
                ScreenLocalSettings screen = GlobalVariables.ProvisionListItems.ScreenSettings[0];
                Device found = SendThenSearch(standIn, ProvisionMessage.Provision(screen)).Single(d => d.MAC == "02:00:00:00:00:02");
                Assert.Equal((ProvisionState.Provisioned, "FLAT-101", false, "127.0.0.2"), (found.ProvisionState, found.ProvisionID, found.DHCP, found.IP.ToString()));
                Assert.Equal((1, 1, 3, 7), (found.Site, found.Building, found.Floor, found.Room));

                DoorLocalSettings door = GlobalVariables.ProvisionListItems.DoorSettings[0];
                door.Network.IP = "127.0.0.40";
                door.Intercom.PanelIndex = 4;
                Device panel = SendThenSearch(standIn, ProvisionMessage.Provision(door)).Single(d => d.MAC == "02:00:00:00:00:04");
                Assert.Equal((ProvisionState.Provisioned, "127.0.0.40", 4), (panel.ProvisionState, panel.IP.ToString(), panel.DeviceIndex));

                Device cleared = SendThenSearch(standIn, ProvisionMessage.ClearProvisionID("02:00:00:00:00:02")).Single(d => d.MAC == "02:00:00:00:00:02");
                Assert.Equal((ProvisionState.NotProvisioned, ""), (cleared.ProvisionState, cleared.ProvisionID));
            }
        }

        [Fact]
        public void ProvisionGlobalSettingsComeFromTheRowsDeploymentProfile()
        {
            GlobalVariables.ProvisionListItems = ProvisioningProjectTests.SampleProject();
            Assert.Equal("Harbour1", (string)ProvisionMessage.Provision(GlobalVariables.ProvisionListItems.ScreenSettings[0]).Element("global").Element("SiteID"));
            Assert.Equal("TowerB", (string)ProvisionMessage.Provision(GlobalVariables.ProvisionListItems.ScreenSettings[1]).Element("global").Element("SiteID"));
        }

        [Fact]
        public void ConfigurationProfileReachesTheScreen()
        {
            GlobalVariables.ProvisionListItems = ProvisioningProjectTests.SampleProject();
            using (StandIn standIn = new StandIn(DiscoveryTests.SampleDevices()))
            {
                ScreenLocalSettings screen = GlobalVariables.ProvisionListItems.ScreenSettings[0];
                SendThenSearch(standIn, ProvisionMessage.Configuration(screen, GlobalVariables.ProvisionListItems.ConfigurationProfile[0]));

                XElement held = standIn.Configurations["02:00:00:00:00:02"];
                Assert.Equal(new[] { "Ceiling", "Wall", "Window" }, new[] { 1, 2, 3 }.Select(i => (string)held.Element($"device_{i}").Element("Description")));
                Assert.Equal(new[] { "light", "thermostat", "blind" }, new[] { 1, 2, 3 }.Select(i => (string)held.Element($"device_{i}").Element("Type")));
                Assert.Null(held.Element("fcu"));
            }
        }
    }
}
