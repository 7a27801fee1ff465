using CyvoVel.Auto_Provisioning;
using CyvoVel.Auto_Provisioning.Smart;
using Xunit;
using static ObviFen.DnakeHeartbeat;

namespace CyvoVel.Tests
{
    public class ProvisioningProjectTests
    {
        /// <summary>
        /// A project as the provisioning window builds it: global settings, a deployment
        /// profile, a configuration profile with rooms and devices, two screens and a door panel.
        /// </summary>
        internal static ProvisionList SampleProject()
        {
            ProvisionList project = new ProvisionList();
            project.GlobalSettings.SiteID = "Harbour1";
            project.GlobalSettings.EnableMultipleDeploymentProfile = true;
            project.GlobalSettings.EnableConfigurationProfile = true;
            project.GlobalSettings.ConciergeIP = "10.0.0.5";
            // The count matches the two feeds in the list below.
            project.GlobalSettings.SecondaryCameraFeedsCount = 2;
            project.GlobalSettings.SecondaryCameraFeeds = new System.Collections.Generic.List<string> { "rtsp://127.0.0.20/main", "rtsp://127.0.0.21/main" };
            // DeploymentProfileID 1 is the profile the second screen points at.
            project.DeploymentProfile.Add(new GlobalSettings { Description = "Tower B", DeploymentProfileID = 1, SiteID = "TowerB", EnableFcuControl = true, FcuServerIP = "10.0.0.9" });

            // ConfigurationProfileID 77 is the profile the first screen points at.
            ConfigurationSettings config = new ConfigurationSettings { Description = "Two bed", ConfigurationProfileID = 77 };
            Assert.Equal(ConfigurationSettings.RoomResult.Successful, config.AddRoom("Lounge", 1));
            Assert.Equal(ConfigurationSettings.RoomResult.Successful, config.AddRoom("Bedroom", 2));
            // The number is the room: the light goes to room 1 (Lounge), and the thermostat and
            // blind go to room 2 (Bedroom).
            Assert.Equal(ConfigurationSettings.DeviceResult.Successful, config.AddDevice(DeviceEnum.Light, "Ceiling", 1, Light.LightMode.Dimmer));
            Assert.Equal(ConfigurationSettings.DeviceResult.Successful, config.AddDevice(DeviceEnum.Thermostat, "Wall", 2));
            Assert.Equal(ConfigurationSettings.DeviceResult.Successful, config.AddDevice(DeviceEnum.Blind, "Window", 2));
            project.ConfigurationProfile.Add(config);

            // Given in lower case; the setter upper-cases it to "FLAT-101".
            ScreenLocalSettings first = new ScreenLocalSettings { ProvisionID = "flat-101", ConfigurationProfileID = 77 };
            first.Network.MAC = "02:00:00:00:00:02";
            first.Network.IP = "127.0.0.2";
            first.Intercom.Site = 1; first.Intercom.Building = 1; first.Intercom.Floor = 3; first.Intercom.Room = 7;
            first.Elevator.Elevator_Floors = new System.Collections.Generic.List<int> { 3, 4 };
            // No IP and DHCP on; global values come from deployment profile 1 rather than the root
            // settings.
            ScreenLocalSettings second = new ScreenLocalSettings { ProvisionID = "flat-102", DeploymentProfileID = 1 };
            second.Network.MAC = "02:00:00:00:00:03";
            second.Network.DHCP_Enabled = true;
            second.SIP.SipUsername = "flat102";
            project.ScreenSettings.Add(first);
            project.ScreenSettings.Add(second);

            DoorLocalSettings door = new DoorLocalSettings();
            door.Network.MAC = "02:00:00:00:00:04";
            door.Network.IP = "127.0.0.4";
            door.Intercom.PanelMode = PanelType.Building;
            door.Intercom.Site = 1; door.Intercom.Building = 1; door.Intercom.PanelIndex = 2;
            project.DoorSettings.Add(door);
            return project;
        }

        [Fact]
        public void SavedProjectOpensWithTheSameListsAndValues()
        {
            ProvisionList project = SampleProject();
            string saved = ProvisionList.ConvertToJson(project);

            ProvisionList opened = ProvisionList.Parse(saved);

            // Comparing the reopened project's JSON with the saved text checks every serialised
            // value at once. The tuples below pin a few values in case both sides drop the same
            // field.
            Assert.Equal(saved, ProvisionList.ConvertToJson(opened));
            // The version read from the file lands in _loadedSoftwareVersion, and a freshly saved
            // file carries project.SoftwareVersion.
            Assert.Equal(project.SoftwareVersion, opened._loadedSoftwareVersion);
            Assert.Equal(("Harbour1", "Tower B", 2), (opened.GlobalSettings.SiteID, opened.DeploymentProfile[0].Description, opened.ConfigurationProfile[0].Rooms.Count));
            Assert.Equal(project.GlobalSettings.SecondaryCameraFeeds, opened.GlobalSettings.SecondaryCameraFeeds);
            Assert.Equal(("FLAT-101", 7, 77), (opened.ScreenSettings[0].ProvisionID, opened.ScreenSettings[0].Intercom.Room, opened.ScreenSettings[0].ConfigurationProfileID));
            Assert.Equal((PanelType.Building, 2), (opened.DoorSettings[0].Intercom.PanelMode, opened.DoorSettings[0].Intercom.PanelIndex));
        }

        [Fact]
        public void OlderFileWithASingleElevatorFloorOpens()
        {
            // This is the older layout: a single Elevator_Floor integer, a MAC with dashes, and no
            // DoorSettings key.
            string older = "{ \"SoftwareVersion\": \"1.9.0\", \"GlobalSettings\": { \"SiteID\": \"Old\" }, \"ScreenSettings\": [ { \"ProvisionID\": \"a1\","
                + " \"Network\": { \"MAC\": \"02-00-00-00-00-09\", \"IP\": \"127.0.0.9\" }, \"Elevator\": { \"Elevator_Enabled\": true, \"Elevator_Floor\": 5 } } ] }";

            ProvisionList opened = ProvisionList.Parse(older);

            Assert.Equal("1.9.0", opened._loadedSoftwareVersion);
            ScreenLocalSettings screen = Assert.Single(opened.ScreenSettings);
            // A single floor opens as a one-element Elevator_Floors list.
            Assert.Equal(new[] { 5 }, screen.Elevator.Elevator_Floors);
            Assert.True(screen.Elevator.Elevator_Enabled);
            // A missing DoorSettings key opens as an empty list, not null.
            Assert.Empty(opened.DoorSettings);
            Assert.Equal("Old", opened.GlobalSettings.SiteID);
        }

        [Fact]
        public void SettingsRulesTheGridsRestOn()
        {
            NetworkSettings network = new NetworkSettings();
            // Dashes become colons and hex letters are upper-cased.
            network.MAC = "02-0a-0b-0c-0d-0e";
            Assert.Equal("02:0A:0B:0C:0D:0E", network.MAC);
            // Eleven hex digits is not a MAC, so the previous value stays.
            network.MAC = "020A0B0C0D0";
            Assert.Equal("02:0A:0B:0C:0D:0E", network.MAC);

            Assert.Equal("FLAT-9", new ScreenLocalSettings { ProvisionID = "flat-9" }.ProvisionID);

            // An address that does not parse keeps the last good one.
            network.IP = "10.1.1.5"; network.IP = "ip";
            network.Mask = "255.255.0.0"; network.Mask = "mask";
            network.Gateway = "10.1.1.1"; network.Gateway = "gw";
            network.DNS = "10.1.1.2"; network.DNS = "dns";
            Assert.Equal(("10.1.1.5", "255.255.0.0", "10.1.1.1", "10.1.1.2"), (network.IP, network.Mask, network.Gateway, network.DNS));
            // The IP fields on the other settings classes follow the same keep-the-last-good-value
            // rule.
            GlobalSettings global = new GlobalSettings { ConciergeIP = "10.0.0.5", FcuServerIP = "10.0.0.6", FcuControllerIP = "10.0.0.7" };
            global.ConciergeIP = "x"; global.FcuServerIP = "y"; global.FcuControllerIP = "z";
            Assert.Equal(("10.0.0.5", "10.0.0.6", "10.0.0.7"), (global.ConciergeIP, global.FcuServerIP, global.FcuControllerIP));
            SipSettings sip = new SipSettings { Realm = "10.0.0.8", StunServerIP = "10.0.0.9" };
            sip.Realm = "realm"; sip.StunServerIP = "stun";
            Assert.Equal(("10.0.0.8", "10.0.0.9"), (sip.Realm, sip.StunServerIP));
            ConfigurationSettings config = new ConfigurationSettings { FcuGatewayIP = "10.0.0.10" };
            config.FcuGatewayIP = "gateway";
            // Read through the copy constructor, so this also checks that the copy keeps the
            // value.
            Assert.Equal("10.0.0.10", new ConfigurationSettings(config).FcuGatewayIP);

            // A new list is announced under the property's own name, so a bound view refreshes.
            ElevatorSettings elevator = new ElevatorSettings();
            System.Collections.Generic.List<string> changed = new System.Collections.Generic.List<string>();
            elevator.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            elevator.Elevator_IPs = new System.Collections.Generic.List<string> { "10.0.0.11" };
            elevator.Elevator_Floors = new System.Collections.Generic.List<int> { 2 };
            Assert.Equal(new[] { nameof(ElevatorSettings.Elevator_IPs), nameof(ElevatorSettings.Elevator_Floors) }, changed);

            // A numeric PanelMode maps straight onto PanelType, and IgnoreBuilding: true sets
            // GlobalPanelMode.
            string door = "{ \"Intercom\": { \"PanelMode\": 7, \"IgnoreBuilding\": true } }";
            PanelIntercomSettings intercom = PanelIntercomSettings.Parse(door);
            Assert.Equal((PanelType)7, intercom.PanelMode);
            Assert.Equal(PanelIntercomSettings.GlobalPanelEnum.IgnoreBuilding, intercom.GlobalPanelMode);
        }
    }
}
