/*
 * Builds Sensor devices from JSON and writes them back out as JSON or as an XML element. Parse
 * copies the shared device fields from SmartDevice.Parse, then reads the sensor type, trigger
 * relay, relay flag and description type. Keys that are absent or of another JSON type keep the
 * field defaults. ConvertToJson writes the sensor type twice, as a number and as a name, and
 * ConvertToXml wraps that JSON in an element named after the index.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Xml.Linq;

namespace CyvoVel.Auto_Provisioning.Smart
{
    public class Sensor : SmartDevice, INotifyPropertyChanged
    {
        internal const int MAX_SENSORS = 32;

        private SensorEnums.SensorMode _sensorType;
        /// <summary>
        /// These defaults stay when Parse finds no valid value: relay 1, relay triggering off and
        /// description type 0.
        /// </summary>
        private int _triggerRelay = 1;
        private bool _enableTriggerRelay = false;
        private int _descriptionType = 0;

        public SensorEnums.SensorMode SensorType
        {
            get { return _sensorType; }
            set
            {
                _sensorType = value;
                OnChanged("SensorType");
            }
        }

        public int TriggerRelay
        {
            get { return _triggerRelay; }
            set
            {
                _triggerRelay = value;
                OnChanged("TriggerRelay");
            }
        }

        public bool EnableTriggerRelay
        {
            get { return _enableTriggerRelay; }
            set
            {
                _enableTriggerRelay = value;
                OnChanged("EnableTriggerRelay");
            }
        }

        public int DescriptionType
        {
            get { return _descriptionType; }
            set
            {
                _descriptionType = value;
                OnChanged("DescriptionType");
            }
        }

        /// <summary>
        /// JObject.Parse throws for text that is not a JSON object. SmartDevice.Parse parses the
        /// text again for Description, DeviceID, UniqueID and ZoneID.
        /// </summary>
        public static Sensor Parse(string json)
        {
            var sensor = new Sensor();
            var jObject = JObject.Parse(json);
            if (jObject != null)
            {
                var device = SmartDevice.Parse(json);
                sensor.Description = device.Description;
                sensor.DeviceID = device.DeviceID;
                sensor.UniqueID = device.UniqueID;
                sensor.ZoneID = device.ZoneID;

                JToken sensorTypeToken = jObject["SensorType"];
                if (sensorTypeToken != null && sensorTypeToken.Type == JTokenType.Integer)
                {
                    // The number is stored as given, without checking that it names a SensorMode
                    // member.
                    sensor.SensorType = (SensorEnums.SensorMode)(int)sensorTypeToken;
                }

                JToken triggerRelayToken = jObject["TriggerRelay"];
                if (triggerRelayToken != null && triggerRelayToken.Type == JTokenType.Integer)
                {
                    sensor.TriggerRelay = (int)triggerRelayToken;
                }

                JToken enableTriggerRelayToken = jObject["EnableTriggerRelay"];
                // A string such as "true" is not JTokenType.Boolean, so it leaves
                // EnableTriggerRelay false.
                if (enableTriggerRelayToken != null && enableTriggerRelayToken.Type == JTokenType.Boolean)
                {
                    sensor.EnableTriggerRelay = (bool)enableTriggerRelayToken;
                }

                JToken descriptionTypeToken = jObject["DescriptionType"];
                if (descriptionTypeToken != null && descriptionTypeToken.Type == JTokenType.Integer)
                {
                    sensor.DescriptionType = (int)descriptionTypeToken;
                }
            }

            return sensor;
        }

        public static string ConvertToJson(Sensor sensor)
        {
            // ZoneID is not written. SingleSensorType comes from Enum.ToString, which gives the
            // member name, or the number as digits when the value names no member.
            var obj = new
            {
                UniqueID = sensor.UniqueID,
                Description = sensor.Description,
                Type = "sensor",
                DeviceID = sensor.DeviceID,
                SensorType = (int)sensor.SensorType,
                SingleSensorType = sensor.SensorType.ToString(),
                DescriptionType = sensor.DescriptionType,
                EnableTriggerRelay = sensor.EnableTriggerRelay,
                TriggerRelay = sensor.TriggerRelay
            };

            return JsonConvert.SerializeObject(obj);
        }

        public static XElement ConvertToXml(Sensor sensor, int index)
        {
            var json = ConvertToJson(sensor);
            // For example, index 0 gives a device_0 root element.
            var xmlDocument = JsonConvert.DeserializeXNode(json, "device_" + index);
            return xmlDocument.Root;
        }
    }
}
