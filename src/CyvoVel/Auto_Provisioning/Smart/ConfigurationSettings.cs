/*
 * Holds one smart-controller configuration: rooms keyed by zone id, lights, thermostats, blinds
 * and sensors tied to a zone and numbered by device id, legacy alarms, and global display and
 * comms options. The room and device methods check ids and look items up through the public
 * collection properties, which return freshly sorted copies. They then edit those shared items, or
 * add and remove through the private backing lists, which keep insertion order. Parse builds an
 * instance from JSON keyed by the public property names, and the copy constructor runs an instance
 * through Json.NET serialization and Parse. Scalar setters raise PropertyChanged (the gateway
 * address only for a valid value); edits to list contents raise nothing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using static CyvoVel.Auto_Provisioning.Smart.Room;

namespace CyvoVel.Auto_Provisioning.Smart
{
    /// <summary>
    /// Object for encapsulating the configuration file for smart controllers
    /// </summary>
    public class ConfigurationSettings : INotifyPropertyChanged
    {
        #region Private Variables

        /// <summary>
        /// Start-up values for a new instance. Parse keeps these for any key that is missing or has
        /// the wrong token type.
        /// </summary>
        private int _configurationProfileId = 0;
        private string _description = string.Empty;
        /// <summary>
        /// Backing lists, kept in insertion order. Methods add and remove through these fields
        /// because the public getters hand out sorted copies, and adding to a copy stores nothing.
        /// The items themselves are shared, so a property set on an item found through a getter
        /// changes the stored item.
        /// </summary>
        private List<Room> _rooms;
        private List<Light> _lights;
        private List<Thermostat> _thermostats;
        private List<Blind> _blinds;
        private List<Sensor> _sensors;
        private List<LegacyAlarm> _legacyAlarms;
        /// <summary>
        /// Thermostat display flags; this class only stores, copies and parses them, with false
        /// until set.
        /// </summary>
        private bool _EnableThermostatScaleReading = false;
        private bool _EnableThermostatSymbol = false;
        private bool _EnableThermostatLabels = false;
        private bool _EnableThermostatValueLabels = false;
        private bool _EnableAlarmsAndSensors = false;
        private IPAddress _FcuGatewayIP = new IPAddress(0);
        private ThermostatUIControlTypes _ThermostatUIControlType = ThermostatUIControlTypes.Dial;
        private CommsTypes _ThermostatCommsType = CommsTypes.ORC_NET;
        /// <summary>
        /// Lighting defaults to DigiTex, which makes AddDevice, SetDeviceId and IsDeviceMaxLimit
        /// number lights per zone, up to 8 each, rather than across the whole controller. Changing
        /// this later does not renumber lights already stored.
        /// </summary>
        private CommsTypes _LightingCommsType = CommsTypes.DigiTex;
        private AlarmCommsTypes _AlarmCommsType = AlarmCommsTypes.Local;

        #endregion

        #region Public Properties 

        /// <summary>
        /// Each setter stores the value and then raises PropertyChanged, passing the property's
        /// name as a literal string that has to match the property for bound listeners to react.
        /// </summary>
        public string Description { get => _description; set { _description = value; OnChanged("Description"); } }
        public int ConfigurationProfileID { get => _configurationProfileId; set { _configurationProfileId = value; OnChanged("ConfigurationProfileID"); } }
        public bool EnableThermostatScaleReading { get => _EnableThermostatScaleReading; set { _EnableThermostatScaleReading = value; OnChanged("EnableThermostatScaleReading"); } }
        public bool EnableThermostatSymbol { get => _EnableThermostatSymbol; set { _EnableThermostatSymbol = value; OnChanged("EnableThermostatSymbol"); } }
        public bool EnableThermostatLabels { get => _EnableThermostatLabels; set { _EnableThermostatLabels = value; OnChanged("EnableThermostatLabels"); } }
        public bool EnableThermostatValueLabels { get => _EnableThermostatValueLabels; set { _EnableThermostatValueLabels = value; OnChanged("EnableThermostatValueLabels"); } }

        public bool EnableAlarmsAndSensors { get => _EnableAlarmsAndSensors; set { _EnableAlarmsAndSensors = value; OnChanged("EnableAlarmsAndSensors"); } }
        /// <summary>
        /// Exposed as text, so it serializes and binds as a string. The setter stores only text
        /// that IPAddress.TryParse accepts, and only then raises FcuGatewayIP. Null or unparsable
        /// text is dropped silently, keeping the previous address and raising nothing.
        /// </summary>
        public string FcuGatewayIP
        {
            get => _FcuGatewayIP != null ? _FcuGatewayIP.ToString() : "0.0.0.0";
            set { if (value != null && IPAddress.TryParse(value, out IPAddress address)) { _FcuGatewayIP = address; OnChanged("FcuGatewayIP"); } }
        }
        public ThermostatUIControlTypes ThermostatUIControlType { get => _ThermostatUIControlType; set { _ThermostatUIControlType = value; OnChanged("ThermostatUIControlType"); } }
        public CommsTypes ThermostatCommsType { get => _ThermostatCommsType; set { _ThermostatCommsType = value; OnChanged("ThermostatCommsType"); } }
        public CommsTypes LightingCommsType { get => _LightingCommsType; set { _LightingCommsType = value; OnChanged("LightingCommsType"); } }
        public AlarmCommsTypes AlarmCommsType { get => _AlarmCommsType; set { _AlarmCommsType = value; OnChanged("AlarmCommsType"); } }

        /// <summary>
        /// Each read sorts the backing list by ZoneID into a new list, so the result is a snapshot:
        /// Add or Remove on it changes nothing stored, and every read re-sorts. The private setter
        /// replaces the whole list and is the only path that raises Rooms.
        /// </summary>
        public List<Room> Rooms
        {
            get => _rooms.OrderBy(x => x.ZoneID).ToList();
            private set { _rooms = value; OnChanged("Rooms"); }
        }
        /// <summary>
        /// Device getters sort by DeviceID only. Under DigiTex lighting, where ids repeat per zone,
        /// lights with equal ids from different zones therefore sit next to each other in insertion
        /// order.
        /// </summary>
        public List<Light> Lights
        {
            get => _lights.OrderBy(x => x.DeviceID).ToList();
            private set { _lights = value; OnChanged("Lights"); }
        }
        public List<Thermostat> Thermostats
        {
            get => _thermostats.OrderBy(x => x.DeviceID).ToList();
            private set { _thermostats = value; OnChanged("Thermostats"); }
        }
        public List<Blind> Blinds
        {
            get => _blinds.OrderBy(x => x.DeviceID).ToList();
            private set { _blinds = value; OnChanged("Blinds"); }
        }
        public List<Sensor> Sensors
        {
            get => _sensors.OrderBy(x => x.DeviceID).ToList();
            private set { _sensors = value; OnChanged("Sensors"); }
        }
        //Legacy Contact Closure
        public List<LegacyAlarm> LegacyAlarms
        {
            get => _legacyAlarms.OrderBy(x => x.IO).ToList();
            set { _legacyAlarms = value; OnChanged("LegacyAlarms"); }
        }

        #endregion

        /// <summary>
        /// Gives every collection an empty list through the private setters. The getters then never
        /// meet a null backing list, and Parse can add straight to the fields.
        /// </summary>
        public ConfigurationSettings()
        {
            Rooms = new List<Room>();
            Lights = new List<Light>();
            Thermostats = new List<Thermostat>();
            Blinds = new List<Blind>();
            Sensors = new List<Sensor>();
            LegacyAlarms = new List<LegacyAlarm>();
        }

        /// <summary>
        /// Copies every public setting of settings into a new instance; the empty lists created
        /// first are replaced by the parsed copy's lists below.
        /// </summary>
        public ConfigurationSettings(ConfigurationSettings settings)
        {
            Rooms = new List<Room>();
            Lights = new List<Light>();
            Thermostats = new List<Thermostat>();
            Blinds = new List<Blind>();
            Sensors = new List<Sensor>();
            LegacyAlarms = new List<LegacyAlarm>();

            // The source is read back through its saved (project file) form first, so this object
            // gets its own rooms and devices: an item edited through one object is not seen
            // through the other.
            settings = Parse(JsonConvert.SerializeObject(settings));
            // These values come from the parsed object's getters, so this instance starts with
            // lists already sorted by zone, device or IO id. No handler can be attached yet, so
            // the OnChanged calls made here reach nobody.
            Rooms = settings.Rooms;
            Lights = settings.Lights;
            Thermostats = settings.Thermostats;
            Blinds = settings.Blinds;
            Sensors = settings.Sensors;
            LegacyAlarms = settings.LegacyAlarms;
            ConfigurationProfileID = settings.ConfigurationProfileID;
            Description = settings.Description;
            EnableThermostatLabels = settings.EnableThermostatLabels;
            EnableThermostatScaleReading = settings.EnableThermostatScaleReading;
            EnableThermostatSymbol = settings.EnableThermostatSymbol;
            EnableThermostatValueLabels = settings.EnableThermostatValueLabels;
            EnableAlarmsAndSensors = settings.EnableAlarmsAndSensors;
            ThermostatCommsType = settings.ThermostatCommsType;
            LightingCommsType = settings.LightingCommsType;
            AlarmCommsType = settings.AlarmCommsType;
            ThermostatUIControlType = settings.ThermostatUIControlType;
            // The address is copied as text, so it passes through the string setter's TryParse
            // check again.
            FcuGatewayIP = settings.FcuGatewayIP;
        }

        /// <summary>
        /// Adds a new room to the configuration
        /// </summary>
        /// <param name="description">Human or Machine friendly description</param>
        /// <param name="zoneId">ID to address the zone by</param>
        /// <returns>Success/failure code</returns>
        public RoomResult AddRoom(string description, int zoneId)
        {
            // Zone ids must lie in 1..Room.MAX_ROOMS. Together with the duplicate check below,
            // this keeps the room count at or under MAX_ROOMS, so AddRoom needs no separate
            // IsRoomMaxLimit test.
            if (!ValidateZoneId(zoneId)) return RoomResult.InvalidZone;     //reject invalid zoneIds
            //reject duplicate zones
            if (Rooms.FindAll(r => r.ZoneID == zoneId).Count == 0)
            {
                // Added to the backing field, not to the sorted copy, so it is stored. The
                // description is kept as given, with no trimming or empty check.
                _rooms.Add(new Room() { Description = description, ZoneID = zoneId });
                return RoomResult.Successful;
            }
            else
            {
                return RoomResult.ZoneAlreadyExists;
            }
        }

        /// <summary>
        /// Sets the description in place, because the room found in the sorted copy is the stored
        /// object. A valid zone with no room returns NoChange; the text is not checked or trimmed.
        /// </summary>
        public RoomResult RenameRoom(int zoneId, string description)
        {
            if (!ValidateZoneId(zoneId)) return RoomResult.InvalidZone;     //reject invalid zoneIds
            Room room = Rooms.Find(r => r.ZoneID == zoneId);

            if (room != null)
            {
                room.Description = description;
                return RoomResult.Successful;
            }
            return RoomResult.NoChange; //no room with the given Zone
        }

        /// <summary>
        /// Moves a room, and every light, thermostat, blind and sensor in it, from oldZoneId to
        /// newZoneId. Both ids must be in range and newZoneId must be free. Passing the same id
        /// twice finds the room itself and returns ZoneAlreadyExists. The same result comes back
        /// when no room has oldZoneId.
        /// </summary>
        public RoomResult SetRoomZoneId(int oldZoneId, int newZoneId)
        {
            if (!ValidateZoneId(oldZoneId) || !ValidateZoneId(newZoneId)) return RoomResult.InvalidZone;     //reject invalid zoneIds
            if (Rooms.FindAll(r => r.ZoneID == newZoneId).Count == 0)
            {
                Room rm = Rooms.Find(r => r.ZoneID == oldZoneId);
                if (rm != null)
                {
                    // Devices are moved before the room. SetSmartZoneID matches devices on
                    // oldZoneId alone, so both steps must use the same pair for the devices to
                    // follow the room.
                    SetSmartZoneID(oldZoneId, newZoneId);
                    rm.ZoneID = newZoneId;
                    return RoomResult.Successful;
                }
            }
            return RoomResult.ZoneAlreadyExists;
        }

        /// <summary>
        /// Sets the Room Zone Type (Room, Outdoor, System, Inactive)
        /// </summary>
        /// <param name="zoneId">The ID of the zone to be set</param>
        /// <param name="type">The room type to set it the zone to</param>
        /// <returns></returns>
        public RoomResult SetRoomZoneType(int zoneId, ZoneDescription type)
        {
            if (!ValidateZoneId(zoneId)) return RoomResult.InvalidZone;     //reject invalid zoneIds
            // Only the ZoneType of an existing room changes; a valid id with no room returns
            // NoChange.
            Room rm = Rooms.Find(r => r.ZoneID == zoneId);
            if (rm != null)
            {
                rm.ZoneType = type;
                return RoomResult.Successful;
            }

            return RoomResult.NoChange;
        }

        /// <summary>
        /// Makes newDefaultZoneId the default room when defaultZone is true, or clears its flag
        /// when false. Example: with rooms 1 (default) and 2, SetDefaultRoom(2, true) clears room 1
        /// and sets room 2. Find stops at the first other default, so each call clears at most one
        /// earlier default.
        /// </summary>
        public RoomResult SetDefaultRoom(int newDefaultZoneId, bool defaultZone)
        {
            if (!ValidateZoneId(newDefaultZoneId)) return RoomResult.InvalidZone;     //reject invalid zoneIds
            //Find the default zone and set it to false
            Room rm = Rooms.Find(r => r.ZoneID != newDefaultZoneId && r.DefaultZone == true);
            if (rm != null)
            {
                // The other room is cleared before the target is looked up, so a call that ends in
                // NoChange can still leave no room marked as default.
                rm.DefaultZone = false;
            }

            //Set the default zone to its new setting
            Room un = Rooms.Find(r => r.ZoneID == newDefaultZoneId);
            if (un != null)
            {
                un.DefaultZone = defaultZone;
                return RoomResult.Successful;
            }
            return RoomResult.NoChange;
        }

        /// <summary>
        /// Removes the room with zoneId and every light, thermostat, blind and sensor whose ZoneID
        /// matches. There is no range check here: an unknown or out-of-range id simply returns
        /// NoChange. LegacyAlarms carry no zone in this code and are left as they are.
        /// </summary>
        public RoomResult RemoveRoom(int zoneId)
        {
            Room room = Rooms.Find(r => r.ZoneID == zoneId);
            if (room != null)
            {
                // Each loop below walks a FindAll result taken from a getter copy, so removing
                // from the backing field during the loop does not disturb the enumeration. Remove
                // finds each item because the copy holds the same objects.
                _rooms.Remove(room);

                //Remove all devices in room
                foreach (Light l in Lights.FindAll(l => l.ZoneID == zoneId))
                {
                    _lights.Remove(l);
                }

                foreach (Thermostat l in Thermostats.FindAll(t => t.ZoneID == zoneId))
                {
                    _thermostats.Remove(l);
                }

                foreach (Blind l in Blinds.FindAll(h => h.ZoneID == zoneId))
                {
                    _blinds.Remove(l);
                }

                foreach (Sensor l in Sensors.FindAll(h => h.ZoneID == zoneId))
                {
                    _sensors.Remove(l);
                }

                return RoomResult.Successful;//zone exists, remove successful
            }
            return RoomResult.NoChange; //zone doesn't exist, not removed
        }

        /// <summary>
        /// Adds a device to an existing room with the lowest free device id; the chosen id is not
        /// returned, so callers find it in the collection. input is scanned by type: the first
        /// matching mode enum sets the device type, the first Dictionary&lt;string, object&gt;
        /// supplies extra settings, and other values are ignored. Unknown device kinds return
        /// NoChange.
        /// </summary>
        public DeviceResult AddDevice(DeviceEnum device, string description, int zoneId, params object[] input)
        {
            // Only the room's existence is checked here, not the zone id range.
            if (!(Rooms.FindAll(r => r.ZoneID == zoneId).Count > 0)) return DeviceResult.InvalidZone;      //Invalid Zone; fail
            // ID is overwritten by every branch that reaches an Add. options collects the
            // candidate ids 1..max, minus those already taken.
            int ID = 1;
            var options = new List<int>();

            switch (device)
            {
                case DeviceEnum.Light:
                    List<Light> lights = new List<Light>();
                    int maxLights = 0;
                    // DigiTex numbers lights per zone from 1 to 8, so two zones may each hold
                    // light 1. Other comms types draw from one pool of 1..Light.MAX_LIGHTS shared
                    // by all zones.
                    if (_LightingCommsType == CommsTypes.DigiTex)
                    {
                        //There's a limit to the number of lights per zone for digitex
                        int limit = Lights.FindAll(x => x.ZoneID == zoneId).Count;

                        // Early exit when the zone already holds 8 lights; the free-id search
                        // below would reach the same MaxLimit result.
                        if (limit >= 8) //Unable to add more lights, this is the last ID in the range
                        {
                            return DeviceResult.MaxLimit;
                        }

                        //8 max per zone
                        maxLights = 8;
                        //set up lights to check the zone's device IDs
                        lights.AddRange(Lights.FindAll(x => x.ZoneID == zoneId));

                    }
                    else
                    {
                        //64 max for whole device
                        maxLights = Light.MAX_LIGHTS;
                        //Set up lights to check all devices
                        lights.AddRange(Lights);
                    }
                    // Free ids are the full range minus the ids in use. Example under DigiTex:
                    // zone 3 holds lights 1, 2 and 4, so options becomes 3, 5, 6, 7, 8 and the new
                    // light gets 3, filling the gap before any higher id.
                    for (int x = 1; x <= maxLights; x++)          //generate master list of valid id numbers
                        options.Add(x);

                    foreach (Light l in lights)       //remove all active device ID numbers
                    {
                        if (options.Contains(l.DeviceID))
                        {
                            options.Remove(l.DeviceID);
                        }
                    }

                    if (options.Count > 0)      //there is potential space for a device, use the lowest one
                        ID = options[0];
                    else                        //we've hit the limit
                    {
                        return DeviceResult.MaxLimit;
                    }


                    // A null, empty or whitespace description becomes "Light " plus the id, for
                    // example "Light 3"; any other text is trimmed. The first LightMode in input
                    // sets the type; without one the light is Switched.
                    _lights.Add(new Light()
                    {
                        ZoneID = zoneId,
                        DeviceID = ID,
                        Description = (string.IsNullOrEmpty(description) || string.IsNullOrWhiteSpace(description)) ? $"Light {ID}" : description.Trim(),
                        LightType = (input.Any(x => x is Light.LightMode)) ? (Light.LightMode)input.OfType<Light.LightMode>().FirstOrDefault() : Light.LightMode.Switched
                    });
                    return DeviceResult.Successful;
                case DeviceEnum.Thermostat:
                    // Thermostat ids come from 1..32 across all zones, not per zone, so a
                    // thermostat in any room uses up one of the 32.
                    for (int x = 1; x <= 32; x++)          //generate master list of valid id numbers
                        options.Add(x);

                    foreach (Thermostat l in Thermostats)       //remove all active device ID numbers
                    {
                        if (options.Contains(l.DeviceID))
                        {
                            options.Remove(l.DeviceID);
                        }
                    }

                    if (options.Count > 0)      //there is potential space for a device, use the lowest one
                        ID = options[0];
                    else                        //we've hit the limit
                    {
                        return DeviceResult.MaxLimit;
                    }
                    var thermostat = new Thermostat()
                    {
                        ZoneID = zoneId,
                        DeviceID = ID,
                        Description = (string.IsNullOrEmpty(description) || string.IsNullOrWhiteSpace(description)) ? $"Thermostat {ID}" : description.Trim(),
                        ThermostatType = (input.Any(x => x is Thermostat.ThermostatMode)) ? (Thermostat.ThermostatMode)input.OfType<Thermostat.ThermostatMode>().FirstOrDefault() : Thermostat.ThermostatMode.Default

                    };

                    // Extra thermostat settings arrive as strings here: "maxTemp" and "minTemp"
                    // must parse as int and "offset" as float, while "halfScale" must be a bool. A
                    // key that is missing, of another type or unparsable is skipped, and the
                    // Thermostat default stays. SetDeviceParameters expects typed int, float and
                    // bool values instead, so one dictionary does not suit both methods.
                    if (input.Any(x => x is Dictionary<string, object>))
                    {
                        var args = input.OfType<Dictionary<string, object>>().FirstOrDefault();

                        if (args != null)
                        {
                            if (args.ContainsKey("maxTemp") && args["maxTemp"] is string)
                            {
                                int maxTemp;

                                // Example: "28" sets 28, while "28.5" fails int parsing and leaves
                                // the default.
                                if (int.TryParse(args["maxTemp"] as string, out maxTemp))
                                    thermostat.MaxTemperature = maxTemp;
                            }

                            if (args.ContainsKey("minTemp") && args["minTemp"] is string)
                            {
                                int minTemp;

                                if (int.TryParse(args["minTemp"] as string, out minTemp))
                                    thermostat.MinTemperature = minTemp;
                            }

                            if (args.ContainsKey("offset") && args["offset"] is string)
                            {
                                float offset;

                                // float.TryParse without a culture argument reads the decimal
                                // separator of the current culture.
                                if (float.TryParse(args["offset"] as string, out offset))
                                    thermostat.Offset = offset;
                            }

                            if (args.ContainsKey("halfScale") && args["halfScale"] is bool)
                                thermostat.UseHalfScale = (bool)args["halfScale"];
                        }
                    }

                    // The thermostat is added only after every option has been applied to it.
                    _thermostats.Add(thermostat);

                    return DeviceResult.Successful;
                case DeviceEnum.Blind:
                    // Blinds take ids from 1..32 across all zones. The only extra setting read for
                    // them is the bool "is_window".
                    for (int x = 1; x <= 32; x++)          //generate master list of valid id numbers
                        options.Add(x);

                    foreach (Blind l in Blinds)       //remove all active device ID numbers
                    {
                        if (options.Contains(l.DeviceID))
                        {
                            options.Remove(l.DeviceID);
                        }
                    }

                    if (options.Count > 0)      //there is potential space for a device, use the lowest one
                        ID = options[0];
                    else                        //we've hit the limit
                    {
                        return DeviceResult.MaxLimit;
                    }


                    var blind = new Blind()
                    {
                        ZoneID = zoneId,
                        DeviceID = ID,
                        Description = (string.IsNullOrEmpty(description) || string.IsNullOrWhiteSpace(description)) ? $"Blind {ID}" : description.Trim()
                    };

                    if (input.Any(x => x is Dictionary<string, object>))
                    {
                        var args = input.OfType<Dictionary<string, object>>().FirstOrDefault();
                        if (args != null)
                        {
                            if (args.ContainsKey("is_window") && args["is_window"] is bool)
                                blind.IsWindow = (bool)args["is_window"];
                        }
                    }

                    _blinds.Add(blind);
                    return DeviceResult.Successful;
                case DeviceEnum.Sensor:

                    // Sensors also take ids from 1..32 across all zones, whatever room they are
                    // in.
                    for (int x = 1; x <= 32; x++)          //generate master list of valid id numbers
                        options.Add(x);

                    foreach (Sensor l in Sensors)       //remove all active device ID numbers
                    {
                        if (options.Contains(l.DeviceID))
                        {
                            options.Remove(l.DeviceID);
                        }
                    }

                    if (options.Count > 0)      //there is potential space for a device, use the lowest one
                        ID = options[0];
                    else                        //we've hit the limit
                    {
                        return DeviceResult.MaxLimit;
                    }

                    // Sensors default to TEMPERATURE when input holds no SensorMode, and get the
                    // name "Sensor " plus the id when the description is blank.
                    var sensor = new Sensor()
                    {
                        ZoneID = zoneId,
                        DeviceID = ID,
                        Description = (string.IsNullOrEmpty(description) || string.IsNullOrWhiteSpace(description)) ? $"Sensor {ID}" : description.Trim(),
                        SensorType = (input.Any(x => x is SensorEnums.SensorMode)) ? (SensorEnums.SensorMode)input.OfType<SensorEnums.SensorMode>().FirstOrDefault() : SensorEnums.SensorMode.TEMPERATURE
                    };


                    if (input.Any(x => x is Dictionary<string, object>))
                    {
                        var args = input.OfType<Dictionary<string, object>>().FirstOrDefault();

                        if (args != null)
                        {
                            // "use_trigger_relay" must be a bool, while "trigger_relay" must be
                            // text that parses as int, for example "2". A boxed int 2 is ignored
                            // here, although SetDeviceParameters would accept it.
                            if (args.ContainsKey("use_trigger_relay") && args["use_trigger_relay"] is bool)
                                sensor.EnableTriggerRelay = (bool)args["use_trigger_relay"];

                            if (args.ContainsKey("trigger_relay") && args["trigger_relay"] is string)
                            {
                                int triggerRelay;
                                if (int.TryParse(args["trigger_relay"] as string, out triggerRelay))
                                    sensor.TriggerRelay = triggerRelay;
                            }
                        }
                    }

                    _sensors.Add(sensor);

                    return DeviceResult.Successful;
                default:
                    return DeviceResult.NoChange;

            }


        }

        /// <summary>
        /// Removes the device that matches both zoneId and deviceId. Returns InvalidZone when the
        /// zone has no room and NoDeviceFound when no device matches.
        /// </summary>
        public DeviceResult RemoveDevice(DeviceEnum device, int zoneId, int deviceId)
        {
            if (!(Rooms.FindAll(r => r.ZoneID == zoneId).Count > 0)) return DeviceResult.InvalidZone;      //Invalid Zone; fail

            switch (device)
            {
                case DeviceEnum.Light:
                    // The lookup needs both ids because DigiTex light ids repeat across zones. The
                    // zone must be given even for kinds whose ids are unique controller-wide.
                    Light o = Lights.Find(l => l.DeviceID == deviceId && l.ZoneID == zoneId);
                    if (o != null)
                    {
                        // Removed from the backing field; the found object is the same one the
                        // sorted copy holds.
                        _lights.Remove(o);
                        return DeviceResult.Successful;
                    }
                    return DeviceResult.NoDeviceFound;
                case DeviceEnum.Thermostat:
                    Thermostat u = Thermostats.Find(l => l.DeviceID == deviceId && l.ZoneID == zoneId);
                    if (u != null)
                    {
                        _thermostats.Remove(u);
                        return DeviceResult.Successful;
                    }
                    return DeviceResult.NoDeviceFound;
                case DeviceEnum.Blind:
                    Blind b = Blinds.Find(l => l.DeviceID == deviceId && l.ZoneID == zoneId);
                    if (b != null)
                    {
                        _blinds.Remove(b);
                        return DeviceResult.Successful;
                    }
                    return DeviceResult.NoDeviceFound;
                case DeviceEnum.Sensor:
                    Sensor s = Sensors.Find(l => l.DeviceID == deviceId && l.ZoneID == zoneId);
                    if (s != null)
                    {
                        _sensors.Remove(s);
                        return DeviceResult.Successful;
                    }
                    return DeviceResult.NoDeviceFound;
                default:
                    return DeviceResult.NoChange;

            }
        }

        /// <summary>
        /// Renames the device in place through the shared item. Unlike AddDevice, the description
        /// is stored as given, with no trimming and no default name for blank text.
        /// </summary>
        public DeviceResult RenameDevice(DeviceEnum device, int zoneId, int deviceId, string description)
        {
            if (!(Rooms.FindAll(r => r.ZoneID == zoneId).Count > 0)) return DeviceResult.InvalidZone;      //Invalid Zone; fail

            switch (device)
            {
                case DeviceEnum.Light:
                    Light o = Lights.Find(l => l.DeviceID == deviceId && l.ZoneID == zoneId);
                    if (o != null)
                    {
                        o.Description = description;
                        return DeviceResult.Successful;
                    }
                    return DeviceResult.NoDeviceFound;
                case DeviceEnum.Thermostat:
                    Thermostat u = Thermostats.Find(l => l.DeviceID == deviceId && l.ZoneID == zoneId);
                    if (u != null)
                    {
                        u.Description = description;
                        return DeviceResult.Successful;
                    }
                    return DeviceResult.NoDeviceFound;
                case DeviceEnum.Blind:
                    Blind b = Blinds.Find(l => l.DeviceID == deviceId && l.ZoneID == zoneId);
                    if (b != null)
                    {
                        b.Description = description;
                        return DeviceResult.Successful;
                    }
                    return DeviceResult.NoDeviceFound;
                case DeviceEnum.Sensor:
                    Sensor s = Sensors.Find(l => l.DeviceID == deviceId && l.ZoneID == zoneId);
                    if (s != null)
                    {
                        s.Description = description;
                        return DeviceResult.Successful;
                    }
                    return DeviceResult.NoDeviceFound;
                default:
                    return DeviceResult.NoChange;

            }
        }

        public DeviceResult SetDeviceId(DeviceEnum device, int oldDeviceId, int newDeviceId, int? zoneId = null)
        {
            // Both ids must lie in the per-type range from ValidateDeviceId; an out-of-range id
            // returns InvalidZone. No room is checked, and zoneId matters only for DigiTex lights.
            // A taken newDeviceId gives DeviceIDAlreadyExists, and so does passing the same id
            // twice.
            if (!ValidateDeviceId(device, oldDeviceId) || !ValidateDeviceId(device, newDeviceId)) return DeviceResult.InvalidZone;   //reject invalid zoneIds

            switch (device)
            {
                case DeviceEnum.Light:
                    // With DigiTex and a zone given, the uniqueness check and the lookup are
                    // limited to that zone, matching AddDevice's per-zone numbering. Otherwise the
                    // check covers all lights, and the first light with oldDeviceId is changed,
                    // whatever its zone.
                    if(_LightingCommsType == CommsTypes.DigiTex && zoneId != null)
                    {
                        //zoned deviceID for Digitex
                        if (Lights.FindAll(r => r.DeviceID == newDeviceId && r.ZoneID == zoneId).Count == 0)
                        {
                            Light light = Lights.Find(l => l.DeviceID == oldDeviceId && l.ZoneID == zoneId);
                            if (light != null)
                            {
                                light.DeviceID = newDeviceId;
                                return DeviceResult.Successful;
                            }
                            return DeviceResult.NoDeviceFound;
                        }
                        return DeviceResult.DeviceIDAlreadyExists;
                    }
                    //unzoned/Open deviceId
                    if (Lights.FindAll(r => r.DeviceID == newDeviceId).Count == 0)
                    {
                        Light light = Lights.Find(l => l.DeviceID == oldDeviceId);
                        if (light != null)
                        {
                            light.DeviceID = newDeviceId;
                            return DeviceResult.Successful;
                        }
                        return DeviceResult.NoDeviceFound;
                    }
                    return DeviceResult.DeviceIDAlreadyExists;
                case DeviceEnum.Thermostat:
                    // Thermostat, blind and sensor ids are unique across all zones, so these
                    // branches ignore zoneId.
                    if (Thermostats.FindAll(r => r.DeviceID == newDeviceId).Count == 0)
                    {
                        Thermostat thermostat = Thermostats.Find(l => l.DeviceID == oldDeviceId);
                        if (thermostat != null)
                        {
                            thermostat.DeviceID = newDeviceId;
                            return DeviceResult.Successful;
                        }
                        return DeviceResult.NoDeviceFound;
                    }
                    return DeviceResult.DeviceIDAlreadyExists;
                case DeviceEnum.Blind:
                    if (Blinds.FindAll(r => r.DeviceID == newDeviceId).Count == 0)
                    {
                        Blind blind = Blinds.Find(l => l.DeviceID == oldDeviceId);
                        if (blind != null)
                        {
                            blind.DeviceID = newDeviceId;
                            return DeviceResult.Successful;
                        }
                        return DeviceResult.NoDeviceFound;
                    }
                    return DeviceResult.DeviceIDAlreadyExists;
                case DeviceEnum.Sensor:
                    if (Sensors.FindAll(r => r.DeviceID == newDeviceId).Count == 0)
                    {
                        Sensor sensor = Sensors.Find(l => l.DeviceID == oldDeviceId);
                        if (sensor != null)
                        {
                            sensor.DeviceID = newDeviceId;
                            return DeviceResult.Successful;
                        }
                        return DeviceResult.NoDeviceFound;
                    }
                    return DeviceResult.DeviceIDAlreadyExists;
                default:
                    break;

            }



            // Reached only from the default branch, for an unknown device kind.
            return DeviceResult.NoChange;
        }

        /// <summary>
        /// Updates settings of one device, found by zone and id. input is scanned by type as in
        /// AddDevice, but dictionary values must already have their final types: int for
        /// temperatures and relays, float for the offset, bool for flags. Example: {"offset", 1.5}
        /// holds a double and is ignored, while {"offset", 1.5f} is applied.
        /// </summary>
        public DeviceResult SetDeviceParameters(DeviceEnum device, int zoneId, int deviceId, params object[] input)
        {
            bool change = false;

            if (!(Rooms.FindAll(r => r.ZoneID == zoneId).Count > 0)) return DeviceResult.InvalidZone;      //Invalid Zone; fail

            switch (device)
            {
                case DeviceEnum.Light:
                    Light o = Lights.Find(l => l.DeviceID == deviceId && l.ZoneID == zoneId);
                    if (o != null)
                    {
                        // Lights have one adjustable setting. Without a LightMode in input the
                        // call returns InvalidParameter rather than NoChange.
                        if (input.Any(x => x is Light.LightMode))
                        {
                            o.LightType = input.OfType<Light.LightMode>().FirstOrDefault();
                            return DeviceResult.Successful;
                        }
                        return DeviceResult.InvalidParameter;
                    }
                    return DeviceResult.NoDeviceFound;
                case DeviceEnum.Thermostat:
                    Thermostat u = Thermostats.Find(l => l.DeviceID == deviceId && l.ZoneID == zoneId);
                    if (u != null)
                    {
                        // For thermostats, blinds and sensors the result is Successful when at
                        // least one field was set and NoChange when none were. change is reset at
                        // the start of each branch.
                        change = false;
                        if (input.Any(x => x is Thermostat.ThermostatMode))
                        {
                            u.ThermostatType = input.OfType<Thermostat.ThermostatMode>().FirstOrDefault();
                            change = true;
                        }

                        if (input.Any(x => x is Dictionary<string, object>))
                        {
                            var args = input.OfType<Dictionary<string, object>>().FirstOrDefault();

                            if (args != null)
                            {
                                if (args.ContainsKey("maxTemp") && args["maxTemp"] is int)
                                {
                                    u.MaxTemperature = (int)args["maxTemp"];
                                    change = true;
                                }

                                if (args.ContainsKey("minTemp") && args["minTemp"] is int)
                                {
                                    u.MinTemperature = (int)args["minTemp"];
                                    change = true;
                                }

                                if (args.ContainsKey("offset") && args["offset"] is float)
                                {
                                    u.Offset = (float)args["offset"];
                                    change = true;
                                }

                                if (args.ContainsKey("halfScale") && args["halfScale"] is bool)
                                {
                                    u.UseHalfScale = (bool)args["halfScale"];
                                    change = true;
                                }
                            }
                        }

                        return change ? DeviceResult.Successful : DeviceResult.NoChange;
                    }
                    return DeviceResult.NoDeviceFound;
                case DeviceEnum.Blind:
                    change = false;
                    Blind b = Blinds.Find(l => l.DeviceID == deviceId && l.ZoneID == zoneId);
                    if (b != null)
                    {
                        if (input.Any(x => x is Blind.BlindDirectionModeEnum))
                        {
                            b.BlindDirectionMode = input.OfType<Blind.BlindDirectionModeEnum>().FirstOrDefault();
                            change = true;
                        }

                        if (input.Any(x => x is Dictionary<string, object>))
                        {
                            var args = input.OfType<Dictionary<string, object>>().FirstOrDefault();
                            if (args != null)
                            {
                                if (args.ContainsKey("is_window") && args["is_window"] is bool)
                                {
                                    b.IsWindow = (bool)args["is_window"];
                                    change = true;
                                }
                            }
                        }

                        return change ? DeviceResult.Successful : DeviceResult.NoChange;
                    }
                    return DeviceResult.NoDeviceFound;
                case DeviceEnum.Sensor:
                    change = false;
                    Sensor s = Sensors.Find(l => l.DeviceID == deviceId && l.ZoneID == zoneId);
                    if (s != null)
                    {
                        if (input.Any(x => x is SensorEnums.SensorMode))
                        {
                            s.SensorType = input.OfType<SensorEnums.SensorMode>().FirstOrDefault();
                            change = true;
                        }

                        if (input.Any(x => x is Dictionary<string, object>))
                        {
                            var args = input.OfType<Dictionary<string, object>>().FirstOrDefault();
                            if (args != null)
                            {
                                if (args.ContainsKey("use_trigger_relay") && args["use_trigger_relay"] is bool)
                                {
                                    s.EnableTriggerRelay = (bool)args["use_trigger_relay"];
                                    change = true;
                                }
                                if (args.ContainsKey("trigger_relay") && args["trigger_relay"] is int)
                                {
                                    s.TriggerRelay = (int)args["trigger_relay"];
                                    change = true;
                                }
                                // "description_type" is set only here; AddDevice does not read it.
                                if (args.ContainsKey("description_type") && args["description_type"] is int)
                                {
                                    s.DescriptionType = (int)args["description_type"];
                                    change = true;
                                }
                            }
                        }

                        return change ? DeviceResult.Successful : DeviceResult.NoChange;
                    }
                    return DeviceResult.NoDeviceFound;
                default:
                    return DeviceResult.NoChange;

            }
        }

        #region validators
        /// <summary>
        /// Valid zone ids are 1..Room.MAX_ROOMS inclusive; 0 and negative numbers fail.
        /// </summary>
        private bool ValidateZoneId(int zoneId)
        {
            return (zoneId >= 1 && zoneId <= Room.MAX_ROOMS);
        }

        /// <summary>
        /// Each kind has an inclusive range from 1 to its class's MAX constant; unknown kinds
        /// always fail.
        /// </summary>
        private bool ValidateDeviceId(DeviceEnum device, int deviceId)
        {
            switch (device)
            {
                case DeviceEnum.Blind:
                    return (deviceId >= 1 && deviceId <= Blind.MAX_BLINDS);
                case DeviceEnum.Light:
                    return (deviceId >= 1 && deviceId <= Light.MAX_LIGHTS);
                case DeviceEnum.Thermostat:
                    return (deviceId >= 1 && deviceId <= Thermostat.MAX_THERMOSTATS);
                case DeviceEnum.Sensor:
                    return (deviceId >= 1 && deviceId <= Sensor.MAX_SENSORS);
                default:
                    return false;
            }
        }
        #endregion


        /// <summary>
        /// Replaces zone id of all devices in zone, without testing. Used for setting ZoneId for a room, as all devices must be updated as well.
        /// </summary>
        /// <param name="oldZoneId">The old room's ID</param>
        /// <param name="newZoneId">The new room's ID</param>
        private void SetSmartZoneID(int oldZoneId, int newZoneId)
        {
            // Repeats the range check so the method does nothing for bad ids even when called on
            // its own. The getters return copies, but the items in them are the stored devices, so
            // ForEach changes their ZoneID. Rooms and legacy alarms are not touched; the caller
            // moves the room.
            if (!ValidateZoneId(oldZoneId) || !ValidateZoneId(newZoneId)) return;

            Lights.FindAll(device => device.ZoneID == oldZoneId).ForEach(device => device.ZoneID = newZoneId);
            Thermostats.FindAll(device => device.ZoneID == oldZoneId).ForEach(device => device.ZoneID = newZoneId);
            Blinds.FindAll(device => device.ZoneID == oldZoneId).ForEach(device => device.ZoneID = newZoneId);
            Sensors.FindAll(device => device.ZoneID == oldZoneId).ForEach(device => device.ZoneID = newZoneId);
        }

        /// <summary>
        /// Reports whether another device of this kind would exceed its cap, and whether the
        /// combined device count is past LimitResult._maxDeviceLimit. The total test uses &gt;, so
        /// 64 devices give false and 65 give true, while the per-kind tests use &gt;=. LegacyAlarms
        /// are not counted.
        /// </summary>
        public LimitResult IsDeviceMaxLimit(DeviceEnum device, int? zoneId = null)
        {
            bool isTotalLimit = ((Blinds.Count + Lights.Count + Thermostats.Count + Sensors.Count) > LimitResult._maxDeviceLimit); //Total device count future proofed

            switch (device)
            {
                case DeviceEnum.Blind:
                    return new LimitResult { IsDeviceLimit = Blinds.Count >= Blind.MAX_BLINDS, IsTotalLimit = isTotalLimit };
                case DeviceEnum.Light:
                    // The 8-per-zone light cap applies only with DigiTex and a given zone;
                    // otherwise the shared Light.MAX_LIGHTS cap is used.
                    if (_LightingCommsType == CommsTypes.DigiTex && zoneId.HasValue)    //Zoned LightBank/HubStar deviceId only
                    {
                        return new LimitResult
                        {
                            IsDeviceLimit = Lights.FindAll(x => x.ZoneID == zoneId).Count >= 8,
                            IsTotalLimit = isTotalLimit
                        };
                    }
                    else                                                                //All other deviceIds
                    {
                        return new LimitResult { IsDeviceLimit = Lights.Count >= Light.MAX_LIGHTS, IsTotalLimit = isTotalLimit };
                    }
                case DeviceEnum.Thermostat:
                    return new LimitResult { IsDeviceLimit = Thermostats.Count >= Thermostat.MAX_THERMOSTATS, IsTotalLimit = isTotalLimit };
                case DeviceEnum.Sensor:
                    return new LimitResult { IsDeviceLimit = Sensors.Count >= Sensor.MAX_SENSORS, IsTotalLimit = isTotalLimit };
                default:
                    break;

            }

            // For an unknown kind only the total is reported, and IsDeviceLimit stays false.
            return new LimitResult
            {
                IsTotalLimit = isTotalLimit
            };
        }

        /// <summary>
        /// True once the room count reaches Room.MAX_ROOMS; AddRoom does not call this itself.
        /// </summary>
        public bool IsRoomMaxLimit()
        {
            return (Rooms.Count >= Room.MAX_ROOMS);
        }

        /// <summary>
        /// Builds settings from a JSON object whose keys match the public property names, as
        /// Json.NET writes them. Each scalar is read only when present with the expected token
        /// type, so a missing key, or "1" where an integer is expected, keeps the constructor
        /// default. JObject.Parse throws on malformed JSON or when the root is not an object.
        /// </summary>
        public static ConfigurationSettings Parse(string json)
        {
            var deserialized = new ConfigurationSettings();

            var obj = JObject.Parse(json);

            if (obj != null)
            {
                JToken descriptionToken = obj["Description"];
                if (descriptionToken != null && descriptionToken.Type == JTokenType.String)
                {
                    deserialized.Description = (string)descriptionToken;
                }



                JToken profileIdToken = obj["ConfigurationProfileID"];
                if (profileIdToken != null && profileIdToken.Type == JTokenType.Integer)
                {
                    deserialized.ConfigurationProfileID = (int)profileIdToken;
                }



                JToken thermostatScaleTToken = obj["EnableThermostatScaleReading"];
                if (thermostatScaleTToken != null && thermostatScaleTToken.Type == JTokenType.Boolean)
                {
                    deserialized.EnableThermostatScaleReading = (bool)thermostatScaleTToken;
                }



                JToken thermostatSymbolTToken = obj["EnableThermostatSymbol"];
                if (thermostatSymbolTToken != null && thermostatSymbolTToken.Type == JTokenType.Boolean)
                {
                    deserialized.EnableThermostatSymbol = (bool)thermostatSymbolTToken;
                }



                JToken thermostatLabelsToken = obj["EnableThermostatLabels"];
                if (thermostatLabelsToken != null && thermostatLabelsToken.Type == JTokenType.Boolean)
                {
                    deserialized.EnableThermostatLabels = (bool)thermostatLabelsToken;
                }



                JToken thermostatValueLabelsToken = obj["EnableThermostatValueLabels"];
                if (thermostatValueLabelsToken != null && thermostatValueLabelsToken.Type == JTokenType.Boolean)
                {
                    deserialized.EnableThermostatValueLabels = (bool)thermostatValueLabelsToken;
                }



                JToken alarmsToken = obj["EnableAlarmsAndSensors"];
                if (alarmsToken != null && alarmsToken.Type == JTokenType.Boolean)
                {
                    deserialized.EnableAlarmsAndSensors = (bool)alarmsToken;
                }



                JToken thermostatControlToken = obj["ThermostatUIControlType"];
                if (thermostatControlToken != null && thermostatControlToken.Type == JTokenType.Integer)
                {
                    // Enum values are read as integers, Json.NET's default enum output, and cast
                    // without a range check, so an undefined number is stored as it is. The member
                    // order of these enums is therefore the saved value.
                    deserialized.ThermostatUIControlType = (ThermostatUIControlTypes)(int)thermostatControlToken;
                }



                JToken thermostatCommsToken = obj["ThermostatCommsType"];
                if (thermostatCommsToken != null && thermostatCommsToken.Type == JTokenType.Integer)
                {
                    deserialized.ThermostatCommsType = (CommsTypes)(int)thermostatCommsToken;
                }
                
                JToken lightingCommsToken = obj["LightingCommsType"];
                if (lightingCommsToken != null && lightingCommsToken.Type == JTokenType.Integer)
                {
                    deserialized.LightingCommsType = (CommsTypes)(int)lightingCommsToken;
                }
                
                JToken alarmCommsToken = obj["AlarmCommsType"];
                if (alarmCommsToken != null && alarmCommsToken.Type == JTokenType.Integer)
                {
                    deserialized.AlarmCommsType = (AlarmCommsTypes)(int)alarmCommsToken;
                }



                JToken gatewayIPToken = obj["FcuGatewayIP"];
                if (gatewayIPToken != null && gatewayIPToken.Type == JTokenType.String)
                    deserialized.FcuGatewayIP = (string)gatewayIPToken;



                //Parse Rooms
                JToken roomSection = obj["Rooms"];
                // Each array element is passed to its type's own Parse as JSON text and appended
                // to the backing field in file order; the getters sort later. Duplicate zone or
                // device ids are not rejected here, unlike in AddRoom and AddDevice, and no change
                // events are raised.
                if (roomSection != null && roomSection.Type == JTokenType.Array)
                {
                    foreach (var room in roomSection)
                    {
                        if (room != null)
                        {
                            Room rm = new Room();
                            rm = Room.Parse(room.ToString());
                            deserialized._rooms.Add(rm);
                        }
                    }
                }



                //Parse Lights
                JToken lightSection = obj["Lights"];
                if (lightSection != null && lightSection.Type == JTokenType.Array)
                {
                    foreach (var light in lightSection)
                    {
                        if (light != null)
                        {
                            Light dev = new Light();
                            dev = Light.Parse(light.ToString());
                            deserialized._lights.Add(dev);
                        }
                    }
                }


                //Parse Thermostats
                JToken thermostatSection = obj["Thermostats"];
                if (thermostatSection != null && thermostatSection.Type == JTokenType.Array)
                {
                    foreach (var thermostat in thermostatSection)
                    {
                        if (thermostat != null)
                        {
                            Thermostat dev = new Thermostat();
                            dev = Thermostat.Parse(thermostat.ToString());
                            deserialized._thermostats.Add(dev);
                        }
                    }
                }



                //Parse Blinds
                JToken blindSection = obj["Blinds"];
                if (blindSection != null && blindSection.Type == JTokenType.Array)
                {
                    foreach (var blind in blindSection)
                    {
                        if (blind != null)
                        {
                            Blind dev = new Blind();
                            dev = Blind.Parse(blind.ToString());
                            deserialized._blinds.Add(dev);
                        }
                    }
                }



                //Parse Sensors
                JToken sensorSection = obj["Sensors"];
                if (sensorSection != null && sensorSection.Type == JTokenType.Array)
                {
                    foreach (var sensor in sensorSection)
                    {
                        if (sensor != null)
                        {
                            Sensor dev = new Sensor();
                            dev = Sensor.Parse(sensor.ToString());
                            deserialized._sensors.Add(dev);
                        }
                    }
                }



                //Parse Legacy Contact Closure
                JToken alarmSection = obj["LegacyAlarms"];
                // Legacy alarms are read the same way. No method in this class adds or removes
                // them after loading.
                if (alarmSection != null && alarmSection.Type == JTokenType.Array)
                {
                    foreach (var legAlarm in alarmSection)
                    {
                        if (legAlarm != null)
                        {
                            LegacyAlarm alarm = new LegacyAlarm();
                            alarm = LegacyAlarm.Parse(legAlarm.ToString());
                            deserialized._legacyAlarms.Add(alarm);
                        }
                    }
                }

            }
            return deserialized;
        }


        #region Device limit testing

        /// <summary>
        /// Result of IsDeviceMaxLimit: IsDeviceLimit is the per-kind cap and IsTotalLimit the
        /// combined one. _maxDeviceLimit is an internal const, so IsDeviceMaxLimit can use it, and
        /// MaxDeviceLimit reports it read-only.
        /// </summary>
        public class LimitResult
        {
            internal const int _maxDeviceLimit = 64;

            private bool isDeviceLimit;
            private bool isTotalLimit;

            public int MaxDeviceLimit { get => _maxDeviceLimit; }
            public bool IsDeviceLimit { get => isDeviceLimit; set => isDeviceLimit = value; }
            public bool IsTotalLimit { get => isTotalLimit; set => isTotalLimit = value; }
        }
        #endregion

        #region Enums

        /// <summary>
        /// Result codes of the room methods. InvalidZone means an id outside 1..Room.MAX_ROOMS;
        /// NoChange means no room has the zone.
        /// </summary>
        public enum RoomResult
        {
            Successful,
            NoChange,
            InvalidDescription,
            InvalidZone,
            ZoneAlreadyExists
        }

        /// <summary>
        /// InvalidZone is returned both for a missing room and, by SetDeviceId, for an out-of-range
        /// device id. MaxLimit means the numbering pool has no free id.
        /// </summary>
        public enum DeviceResult
        {
            Successful,
            InvalidZone,
            NoChange,
            MaxLimit,
            NoDeviceFound,
            DeviceIDAlreadyExists,
            InvalidParameter,
        }

        /// <summary>
        /// Stored in JSON as an integer by position: Dial 0, Stepper 1. The Description attributes
        /// hold label text apart from the member names.
        /// </summary>
        public enum ThermostatUIControlTypes
        {
            [Description("Dial")]
            Dial,
            [Description("Stepper")]
            Stepper
        }

        /// <summary>
        /// Saved as integers by position: ORC_NET 0, DigiTex 1, RS_485 2, DigiLux 3, so inserting a
        /// member before others changes what existing files mean. In this class only DigiTex
        /// changes behavior, and only for lighting.
        /// </summary>
        public enum CommsTypes
        {
            [Description("ORC-NET")]
            ORC_NET,
            [Description("DigiTex")]
            DigiTex,
            [Description("RS-485")]
            RS_485,
            [Description("DigiLux")]
            DigiLux,
        }
        /// <summary>
        /// A separate enum from CommsTypes, so its ORC_NET is stored as 1, not 0.
        /// </summary>
        public enum AlarmCommsTypes
        {
            [Description("Local")]
            Local,
            [Description("ORC-NET")]
            ORC_NET,
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when at least one handler is attached. Being
        /// internal, it can also be called by other types in the same assembly.
        /// </summary>
        internal void OnChanged(string prop)         // the method that raises the event
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
