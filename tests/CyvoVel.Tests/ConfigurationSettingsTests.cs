using CyvoVel.Auto_Provisioning.Smart;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static CyvoVel.Auto_Provisioning.Smart.ConfigurationSettings;

namespace CyvoVel.Tests
{
    public class ConfigurationSettingsTests
    {
        [Fact]
        public void RoomsAreLimitedUniqueAndCarryTheirDevices()
        {
            ConfigurationSettings config = new ConfigurationSettings();
            // Zones 1 to 32 fill the room limit. A further room in zone 33 gives InvalidZone.
            for (int zone = 1; zone <= 32; zone++) Assert.Equal(RoomResult.Successful, config.AddRoom($"Room {zone}", zone));
            Assert.True(config.IsRoomMaxLimit());
            Assert.Equal(RoomResult.InvalidZone, config.AddRoom("Extra", 33));

            // Removing zone 2 frees it for the move below, while zone 1 stays taken.
            config.RemoveRoom(2);
            Assert.Equal(RoomResult.ZoneAlreadyExists, config.AddRoom("Again", 1));
            config.AddDevice(DeviceEnum.Light, "Lamp", 1);
            config.AddDevice(DeviceEnum.Thermostat, "Heat", 1);
            // Moving room 1 to zone 2 must carry its light and thermostat to that zone.
            Assert.Equal(RoomResult.Successful, config.SetRoomZoneId(1, 2));
            Assert.All(config.Lights, l => Assert.Equal(2, l.ZoneID));
            Assert.All(config.Thermostats, t => Assert.Equal(2, t.ZoneID));

            // Removing a room also removes the devices in its zone.
            config.RemoveRoom(2);
            Assert.Empty(config.Lights);
            Assert.Empty(config.Thermostats);
        }

        [Fact]
        public void DevicesGetTheLowestFreeIdWithinTheirLimits()
        {
            ConfigurationSettings config = new ConfigurationSettings { LightingCommsType = CommsTypes.DigiTex };
            config.AddRoom("Lounge", 1);
            config.AddRoom("Hall", 2);
            for (int i = 0; i < 8; i++) Assert.Equal(DeviceResult.Successful, config.AddDevice(DeviceEnum.Light, null, 1));
            // With DigiTex the ninth light in zone 1 is refused, yet zone 2 still takes one.
            Assert.Equal(DeviceResult.MaxLimit, config.AddDevice(DeviceEnum.Light, null, 1));
            Assert.Equal(DeviceResult.Successful, config.AddDevice(DeviceEnum.Light, null, 2));
            config.RemoveDevice(DeviceEnum.Light, 1, 3);
            // Light 3 was freed, so the new light gets ID 3, the lowest free ID, not 9.
            config.AddDevice(DeviceEnum.Light, "Refill", 1);
            Assert.Equal(3, config.Lights.Single(l => l.Description == "Refill").DeviceID);

            ConfigurationSettings other = new ConfigurationSettings { LightingCommsType = CommsTypes.RS_485 };
            other.AddRoom("Lounge", 1);
            other.AddRoom("Hall", 2);
            // With RS_485, 64 lights spread over two zones reach the limit.
            for (int i = 0; i < 64; i++) Assert.Equal(DeviceResult.Successful, other.AddDevice(DeviceEnum.Light, null, 1 + i % 2));
            Assert.Equal(DeviceResult.MaxLimit, other.AddDevice(DeviceEnum.Light, null, 2));

            foreach (DeviceEnum kind in new[] { DeviceEnum.Thermostat, DeviceEnum.Blind, DeviceEnum.Sensor })
            {
                // Thermostats, blinds and sensors each reach their limit at 32 over two zones.
                for (int i = 0; i < 32; i++) Assert.Equal(DeviceResult.Successful, other.AddDevice(kind, null, 1 + i % 2));
                Assert.Equal(DeviceResult.MaxLimit, other.AddDevice(kind, null, 1));
            }
            // Zone 5 has no room, so the zone check applies before any limit.
            Assert.Equal(DeviceResult.InvalidZone, other.AddDevice(DeviceEnum.Blind, null, 5));
        }

        [Fact]
        public void ThermostatOffsetIsStoredAsAFloat()
        {
            ConfigurationSettings config = new ConfigurationSettings();
            config.AddRoom("Lounge", 1);
            config.AddDevice(DeviceEnum.Thermostat, "Wall", 1);

            // As ThermostatConfigurationControl passes a truncated half-degree offset.
            float truncated = (float)System.Math.Truncate(2.5f);
            Assert.Equal(DeviceResult.Successful, config.SetDeviceParameters(DeviceEnum.Thermostat, 1, 1, new Dictionary<string, object> { { "offset", truncated } }));
            Assert.Equal(2f, config.Thermostats[0].Offset);
            // An offset given as a double leaves the thermostat unchanged and gives NoChange.
            Assert.Equal(DeviceResult.NoChange, config.SetDeviceParameters(DeviceEnum.Thermostat, 1, 1, new Dictionary<string, object> { { "offset", 1.0 } }));
            Assert.Equal(DeviceResult.NoDeviceFound, config.SetDeviceParameters(DeviceEnum.Thermostat, 1, 9, new Dictionary<string, object> { { "offset", 1f } }));
        }

        [Fact]
        public void ProfileReadBackHasTheSameRoomsAndDevices()
        {
            ConfigurationSettings config = new ConfigurationSettings { Description = "Studio", ConfigurationProfileID = 5, LightingCommsType = CommsTypes.DigiLux };
            config.AddRoom("Lounge", 1);
            config.AddRoom("Bath", 4);
            config.AddDevice(DeviceEnum.Light, "Spot", 4, Light.LightMode.Dimmer);
            config.AddDevice(DeviceEnum.Blind, "Curtain", 1);
            config.AddDevice(DeviceEnum.Sensor, "Smoke", 1, CyvoVel.Auto_Provisioning.SensorEnums.SensorMode.Smoke);
            string json = JsonConvert.SerializeObject(config);

            ConfigurationSettings read = ConfigurationSettings.Parse(json);

            // Serialising the parsed copy gives identical JSON, so Parse keeps every serialised
            // field and the room order.
            Assert.Equal(json, JsonConvert.SerializeObject(read));
            Assert.Equal(new[] { "Lounge", "Bath" }, read.Rooms.Select(r => r.Description));
            Assert.Equal((Light.LightMode.Dimmer, 4), (read.Lights[0].LightType, read.Lights[0].ZoneID));
        }

        [Fact]
        public void DuplicateHasItsOwnRoomsAndDevices()
        {
            ConfigurationSettings original = new ConfigurationSettings { Description = "Studio" };
            original.AddRoom("Lounge", 1);
            original.AddDevice(DeviceEnum.Light, "Spot", 1);

            ConfigurationSettings copy = new ConfigurationSettings(original);
            Assert.Equal(JsonConvert.SerializeObject(original), JsonConvert.SerializeObject(copy));
            // The copy is changed here, then the original is checked for its old names. This shows
            // the copy holds its own rooms and devices.
            Assert.Equal(DeviceResult.Successful, copy.RenameDevice(DeviceEnum.Light, 1, 1, "Lamp"));
            Assert.Equal(RoomResult.Successful, copy.RenameRoom(1, "Den"));

            Assert.Equal(("Spot", "Lounge"), (original.Lights[0].Description, original.Rooms[0].Description));
        }
    }
}
