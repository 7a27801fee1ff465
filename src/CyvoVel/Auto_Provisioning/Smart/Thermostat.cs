/*
 * Builds Thermostat devices from JSON and writes them back out as JSON or as an XML element. Parse
 * copies the shared device fields from SmartDevice.Parse, then reads each thermostat setting only
 * when its key holds the expected JSON type, so missing or mistyped keys keep the field defaults.
 * The nine voltage properties read and write three three-slot arrays, indexed low, mid and high.
 * ConvertToJson adds the voltage values as one nested object only when voltage control is on and
 * drops null values, and ConvertToXml turns that JSON into an element named after the index.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Xml.Linq;

namespace CyvoVel.Auto_Provisioning.Smart
{
    public class Thermostat : SmartDevice, INotifyPropertyChanged
    {
        internal const int MAX_THERMOSTATS = 32;

        public enum ThermostatMode
        {
            Default
        }

        private ThermostatMode _thermostatType;
        float _offset = 0;
        /// <summary>
        /// These defaults stay when Parse finds no valid value: a range of 16 to 32, no offset, no
        /// FCU and voltage control off.
        /// </summary>
        int _minTemp = 16;
        int _maxTemp = 32;
        bool _useHalfScale = false;
        int? _fcuId = null;
        bool _enableVoltageControl = false;
        /// <summary>
        /// Slot 0 is low, slot 1 is mid and slot 2 is high. Each instance gets its own arrays from
        /// these initializers, so setting FanVMid on one thermostat leaves every other thermostat
        /// unchanged.
        /// </summary>
        int?[] _fanV = new int?[] { 20, 40, 60 };
        int?[] _chwV = new int?[] { 20, 40, 100 };
        int?[] _lthwV = new int?[] { 20, 40, 100 };

        public ThermostatMode ThermostatType
        {
            get { return _thermostatType; }
            set
            {
                _thermostatType = value;
                OnChanged("ThermostatType");
            }
        }

        public float Offset
        {
            get { return _offset; }
            set
            {
                _offset = value;
                OnChanged("Offset");
            }
        }

        public int MinTemperature
        {
            get { return _minTemp; }
            set
            {
                _minTemp = value;
                OnChanged("MinTemperature");
            }
        }

        public int MaxTemperature
        {
            get { return _maxTemp; }
            set
            {
                _maxTemp = value;
                OnChanged("MaxTemperature");
            }
        }

        public bool UseHalfScale
        {
            get { return _useHalfScale; }
            set
            {
                _useHalfScale = value;
                OnChanged("UseHalfScale");
            }
        }

        public int? FcuId
        {
            get { return _fcuId; }
            set
            {
                _fcuId = value;
                OnChanged("FcuId");
            }
        }

        public bool EnableVoltageControl
        {
            get { return _enableVoltageControl; }
            set
            {
                _enableVoltageControl = value;
                OnChanged("EnableVoltageControl");
            }
        }


        /// <summary>
        /// Reads and writes slot 0 of _fanV. FanVMid and FanVHigh below use slots 1 and 2 of the
        /// same array, and the Chw and Lthw properties follow the same pattern.
        /// </summary>
        public int? FanVLow
        {
            get { return _fanV[0]; }
            set
            {
                _fanV[0] = value;
                OnChanged("FanVLow");
            }
        }

        public int? FanVMid
        {
            get { return _fanV[1]; }
            set
            {
                _fanV[1] = value;
                OnChanged("FanVMid");
            }
        }

        public int? FanVHigh
        {
            get { return _fanV[2]; }
            set
            {
                _fanV[2] = value;
                OnChanged("FanVHigh");
            }
        }

        public int? ChwVLow
        {
            get { return _chwV[0]; }
            set
            {
                _chwV[0] = value;
                OnChanged("ChwVLow");
            }
        }

        public int? ChwVMid
        {
            get { return _chwV[1]; }
            set
            {
                _chwV[1] = value;
                OnChanged("ChwVMid");
            }
        }

        public int? ChwVHigh
        {
            get { return _chwV[2]; }
            set
            {
                _chwV[2] = value;
                OnChanged("ChwVHigh");
            }
        }

        public int? LthwVLow
        {
            get { return _lthwV[0]; }
            set
            {
                _lthwV[0] = value;
                OnChanged("LthwVLow");
            }
        }

        public int? LthwVMid
        {
            get { return _lthwV[1]; }
            set
            {
                _lthwV[1] = value;
                OnChanged("LthwVMid");
            }
        }

        public int? LthwVHigh
        {
            get { return _lthwV[2]; }
            set
            {
                _lthwV[2] = value;
                OnChanged("LthwVHigh");
            }
        }

        /// <summary>
        /// JObject.Parse throws for text that is not a JSON object. SmartDevice.Parse reads the
        /// same text again for the four shared fields.
        /// </summary>
        public static Thermostat Parse(string json)
        {
            var thermostat = new Thermostat();
            var jObject = JObject.Parse(json);
            if (jObject != null)
            {
                var device = SmartDevice.Parse(json);
                thermostat.Description = device.Description;
                thermostat.DeviceID = device.DeviceID;
                thermostat.UniqueID = device.UniqueID;
                thermostat.ZoneID = device.ZoneID;

                JToken thermostatTypeToken = jObject["ThermostatType"];
                if (thermostatTypeToken != null && thermostatTypeToken.Type == JTokenType.Integer)
                {
                    // The number is stored without a range check, although ThermostatMode has only
                    // Default (0).
                    thermostat.ThermostatType = (ThermostatMode)(int)thermostatTypeToken;
                }

                JToken offsetToken = jObject["Offset"];
                // Only a JSON number with a decimal part counts. "Offset": 1.5 sets 1.5, but
                // "Offset": 2 is JTokenType.Integer and leaves Offset at 0.
                if (offsetToken != null && offsetToken.Type == JTokenType.Float)
                {
                    thermostat.Offset = (float)offsetToken;
                }

                JToken minTemperatureToken = jObject["MinTemperature"];
                if (minTemperatureToken != null && minTemperatureToken.Type == JTokenType.Integer)
                {
                    thermostat.MinTemperature = (int)minTemperatureToken;
                }

                JToken maxTemperatureToken = jObject["MaxTemperature"];
                if (maxTemperatureToken != null && maxTemperatureToken.Type == JTokenType.Integer)
                {
                    thermostat.MaxTemperature = (int)maxTemperatureToken;
                }

                JToken useHalfScaleToken = jObject["UseHalfScale"];
                if (useHalfScaleToken != null && useHalfScaleToken.Type == JTokenType.Boolean)
                {
                    thermostat.UseHalfScale = (bool)useHalfScaleToken;
                }

                JToken enableVoltageControlToken = jObject["EnableVoltageControl"];
                // The voltage keys below are read whatever this flag says. Voltage values given
                // while control is off still replace the defaults and are kept for when the flag
                // is turned on.
                if (enableVoltageControlToken != null && enableVoltageControlToken.Type == JTokenType.Boolean)
                {
                    thermostat.EnableVoltageControl = (bool)enableVoltageControlToken;
                }

                JToken fcuIdToken = jObject["FcuId"];
                // A JSON null has JTokenType.Null, so "FcuId": null leaves FcuId null, just as a
                // missing key does.
                if (fcuIdToken != null && fcuIdToken.Type == JTokenType.Integer)
                {
                    thermostat.FcuId = (int)fcuIdToken;
                }

                JToken fanVLowToken = jObject["FanVLow"];
                if (fanVLowToken != null && fanVLowToken.Type == JTokenType.Integer)
                {
                    // Each voltage key is read the same way: an integer replaces the default in
                    // its slot, and anything else, including null, keeps the default. These values
                    // therefore cannot be cleared to null through Parse.
                    thermostat.FanVLow = (int)fanVLowToken;
                }

                JToken fanVMidToken = jObject["FanVMid"];
                if (fanVMidToken != null && fanVMidToken.Type == JTokenType.Integer)
                {
                    thermostat.FanVMid = (int)fanVMidToken;
                }

                JToken fanVHighToken = jObject["FanVHigh"];
                if (fanVHighToken != null && fanVHighToken.Type == JTokenType.Integer)
                {
                    thermostat.FanVHigh = (int)fanVHighToken;
                }

                JToken chwVLowToken = jObject["ChwVLow"];
                if (chwVLowToken != null && chwVLowToken.Type == JTokenType.Integer)
                {
                    thermostat.ChwVLow = (int)chwVLowToken;
                }

                JToken chwVMidToken = jObject["ChwVMid"];
                if (chwVMidToken != null && chwVMidToken.Type == JTokenType.Integer)
                {
                    thermostat.ChwVMid = (int)chwVMidToken;
                }

                JToken chwVHighToken = jObject["ChwVHigh"];
                if (chwVHighToken != null && chwVHighToken.Type == JTokenType.Integer)
                {
                    thermostat.ChwVHigh = (int)chwVHighToken;
                }

                JToken lthwVLowToken = jObject["LthwVLow"];
                if (lthwVLowToken != null && lthwVLowToken.Type == JTokenType.Integer)
                {
                    thermostat.LthwVLow = (int)lthwVLowToken;
                }

                JToken lthwVMidToken = jObject["LthwVMid"];
                if (lthwVMidToken != null && lthwVMidToken.Type == JTokenType.Integer)
                {
                    thermostat.LthwVMid = (int)lthwVMidToken;
                }

                JToken lthwVHighToken = jObject["LthwVHigh"];
                if (lthwVHighToken != null && lthwVHighToken.Type == JTokenType.Integer)
                {
                    thermostat.LthwVHigh = (int)lthwVHighToken;
                }
            }

            return thermostat;
        }

        public static string ConvertToJson(Thermostat thermostat)
        {
            // FcuId, ThermostatType and ZoneID are not written.
            var obj = new
            {
                UniqueID = thermostat.UniqueID,
                Description = thermostat.Description,
                Type = "thermostat",
                DeviceID = thermostat.DeviceID,
                Offset = thermostat.Offset,
                MinTemperature = thermostat.MinTemperature,
                MaxTemperature = thermostat.MaxTemperature,
                UseHalfScale = thermostat.UseHalfScale,
                VoltageControl = thermostat.EnableVoltageControl ? (object)new
                {
                    // This object is present only when EnableVoltageControl is true. In the other
                    // case the null is removed by NullValueHandling.Ignore, so the key is left out
                    // rather than written as null.
                    FanVLow = thermostat.FanVLow,
                    FanVMid = thermostat.FanVMid,
                    FanVHigh = thermostat.FanVHigh,
                    ChwVLow = thermostat.ChwVLow,
                    ChwVMid = thermostat.ChwVMid,
                    ChwVHigh = thermostat.ChwVHigh,
                    LthwVLow = thermostat.LthwVLow,
                    LthwVMid = thermostat.LthwVMid,
                    LthwVHigh = thermostat.LthwVHigh
                }
                : null
            };

            // Ignore also drops null members inside VoltageControl, so a null FanVMid is left out
            // rather than written as null.
            var json = JsonConvert.SerializeObject(obj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            return json;
        }

        public static XElement ConvertToXml(Thermostat thermostat, int index)
        {
            var json = ConvertToJson(thermostat);
            // VoltageControl becomes a nested element with one child per voltage value, under a
            // root named device_ plus the index, such as device_4.
            var xmlDocument = JsonConvert.DeserializeXNode(json, "device_" + index);
            return xmlDocument.Root;
        }
    }
}
