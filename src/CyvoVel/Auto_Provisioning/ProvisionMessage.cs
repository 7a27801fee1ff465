using CyvoVel.Auto_Provisioning.Smart;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Linq;
using System.Xml.Linq;

namespace CyvoVel.Auto_Provisioning
{
    /// <summary>
    /// The provisioning messages sent to one device, named by its MAC, in the form of the
    /// discovery request (&lt;provisioning&gt;&lt;command&gt;...&lt;/command&gt;...&lt;/provisioning&gt;) and
    /// with the discovery reply's field names.
    /// </summary>
    public static class ProvisionMessage
    {
        /// <summary>
        /// The global settings that apply to a row: its deployment profile's when it names one,
        /// else the project's global settings (as FCU chooses).
        /// </summary>
        public static GlobalSettings GlobalFor(LocalSettings row)
        {
            ProvisionList list = GlobalVariables.ProvisionListItems;
            return (row.DeploymentProfileID != 0 ? list.DeploymentProfile.Find(x => x.DeploymentProfileID == row.DeploymentProfileID) : null) ?? list.GlobalSettings;
        }

        /// <summary>
        /// A row's settings: provisioning id, intercom, network, SIP, elevator (screens) and the
        /// global settings that apply to it.
        /// </summary>
        public static XElement Provision(LocalSettings row)
        {
            ScreenLocalSettings screen = row as ScreenLocalSettings;
            DoorLocalSettings door = row as DoorLocalSettings;
            IntercomSettings place = (IntercomSettings)screen?.Intercom ?? door.Intercom;
            XElement intercom = new XElement("intercom",
                new XElement("site", place.Site),
                new XElement("building", place.Building),
                new XElement("floor", place.Floor),
                new XElement("room", place.Room));
            if (screen != null)
                intercom.Add(new XElement("device_code", (int)screen.Intercom.DeviceNumber), new XElement("sync", screen.Intercom.SyncCode));
            else
                intercom.Add(new XElement("panel_index", door.Intercom.PanelIndex), new XElement("panel_mode", (int)door.Intercom.PanelMode),
                    new XElement("global_panel_mode", (int)door.Intercom.GlobalPanelMode));

            XElement message = Message("provision", row.Network.MAC,
                new XElement("provisioning_id", screen?.ProvisionID ?? string.Empty),
                intercom,
                new XElement("network",
                    new XElement("dhcp", row.Network.DHCP_Enabled ? 1 : 0),
                    new XElement("ip", row.Network.IP),
                    new XElement("mask", row.Network.Mask),
                    new XElement("gateway", row.Network.Gateway),
                    new XElement("dns", row.Network.DNS),
                    new XElement("mac", row.Network.MAC)),
                ConvertToXml((object)screen?.SIP ?? door.SIP, "sip"));
            if (screen != null) message.Add(ConvertToXml(screen.Elevator, "elevator"));
            message.Add(ConvertToXml(GlobalFor(row), "global"));
            return message;
        }

        /// <summary>
        /// Tells the device with this MAC to clear its provisioning id.
        /// </summary>
        public static XElement ClearProvisionID(string mac)
        {
            return Message("clear_provisioning_id", mac);
        }

        /// <summary>
        /// A screen's configuration profile: the profile's settings, each room (room_N, with its
        /// zone type by its EnumMember value) holding its devices (device_N) through the Smart
        /// classes' ConvertToXml, the alarms (alarm_N), and the FCU data when FCU control is on.
        /// </summary>
        public static XElement Configuration(ScreenLocalSettings screen, ConfigurationSettings config)
        {
            XElement message = Message("configuration", screen.Network.MAC, new XElement("provisioning_id", screen.ProvisionID), new XElement("profile", config.Description),
                ConvertToXml(new
                {
                    config.EnableThermostatScaleReading, config.EnableThermostatSymbol, config.EnableThermostatLabels, config.EnableThermostatValueLabels,
                    config.EnableAlarmsAndSensors, config.ThermostatUIControlType, config.ThermostatCommsType, config.LightingCommsType, config.AlarmCommsType
                }, "settings"));
            int zone = 1;
            foreach (Room room in config.Rooms)
            {
                XElement roomXml = ConvertToXml(new { room.ZoneID, room.Description, room.ZoneType, room.DefaultZone }, "room_" + zone++, new StringEnumConverter());
                int device = 1;
                foreach (Light light in config.Lights.Where(x => x.ZoneID == room.ZoneID)) roomXml.Add(Light.ConvertToXml(light, device++));
                foreach (Thermostat thermostat in config.Thermostats.Where(x => x.ZoneID == room.ZoneID)) roomXml.Add(Thermostat.ConvertToXml(thermostat, device++));
                foreach (Blind blind in config.Blinds.Where(x => x.ZoneID == room.ZoneID)) roomXml.Add(Blind.ConvertToXml(blind, device++));
                foreach (Sensor sensor in config.Sensors.Where(x => x.ZoneID == room.ZoneID)) roomXml.Add(Sensor.ConvertToXml(sensor, device++));
                message.Add(roomXml);
            }
            int alarm = 1;
            foreach (LegacyAlarm legacyAlarm in config.LegacyAlarms) message.Add(LegacyAlarm.ConvertToXml(legacyAlarm, alarm++));
            FCU fcu = new FCU(screen, config);
            if (fcu.Enabled) message.Add(new XElement("fcu", FCU.ConvertToJson(fcu)));
            return message;
        }

        private static XElement Message(string command, string mac, params object[] content)
        {
            return new XElement("provisioning", new XElement("command", command), new XElement("mac", mac), content);
        }

        /// <summary>
        /// A settings object as XML: its JSON with each property an element, as the Smart classes do.
        /// </summary>
        private static XElement ConvertToXml(object settings, string name, params JsonConverter[] converters)
        {
            return JsonConvert.DeserializeXNode(JsonConvert.SerializeObject(settings, converters), name).Root;
        }
    }
}
