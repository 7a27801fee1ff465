/*
 * Builds Light devices from JSON and writes them back out as JSON or as an XML element. Parse
 * fills the shared device fields through SmartDevice.Parse, then reads the brightness and mode
 * settings, each only when its key holds an integer. ConvertToJson reports the mode as a Dimmer
 * flag, and ConvertToXml wraps that same JSON in an element named after the given index.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Xml.Linq;

namespace CyvoVel.Auto_Provisioning.Smart
{
    public class Light : SmartDevice, INotifyPropertyChanged
    {
        internal const int MAX_LIGHTS = 64;

        public enum LightMode
        {
            Switched,
            Dimmer
        }

        /// <summary>
        /// These start at 0, and Parse leaves them there when a key is missing. A parsed light with
        /// no brightness keys therefore has MinBrightness, MaxBrightness and StepIncrement all 0.
        /// </summary>
        int _minBrightness;
        int _maxBrightness;
        int _stepIncrement;

        Light.LightMode _lightType;

        public int MinBrightness
        {
            get { return _minBrightness; }
            set
            {
                _minBrightness = value;
                OnChanged("MinBrightness");
            }
        }

        public int MaxBrightness
        {
            get { return _maxBrightness; }
            set
            {
                _maxBrightness = value;
                OnChanged("MaxBrightness");
            }
        }

        public int StepIncrement
        {
            get { return _stepIncrement; }
            set
            {
                _stepIncrement = value;
                OnChanged("StepIncrement");
            }
        }

        public LightMode LightType
        {
            get { return _lightType; }
            set
            {
                _lightType = value;
                OnChanged("LightType");
            }
        }

        /// <summary>
        /// JObject.Parse throws on text that is not a JSON object. SmartDevice.Parse reads the same
        /// text again for Description, DeviceID, UniqueID and ZoneID.
        /// </summary>
        public static Light Parse(string json)
        {
            var light = new Light();
            var jObject = JObject.Parse(json);
            if (jObject != null)
            {
                var device = SmartDevice.Parse(json);
                light.Description = device.Description;
                light.DeviceID = device.DeviceID;
                light.UniqueID = device.UniqueID;
                light.ZoneID = device.ZoneID;

                JToken lightTypeToken = jObject["LightType"];
                if (lightTypeToken != null && lightTypeToken.Type == JTokenType.Integer)
                {
                    // The number is cast without checking that it names a member, so 7 is stored
                    // as LightMode 7.
                    light.LightType = (LightMode)(int)lightTypeToken;
                }

                JToken minBrightnessToken = jObject["MinBrightness"];
                if (minBrightnessToken != null && minBrightnessToken.Type == JTokenType.Integer)
                {
                    light.MinBrightness = (int)minBrightnessToken;
                }

                JToken maxBrightnessToken = jObject["MaxBrightness"];
                if (maxBrightnessToken != null && maxBrightnessToken.Type == JTokenType.Integer)
                {
                    light.MaxBrightness = (int)maxBrightnessToken;
                }

                JToken stepIncrementToken = jObject["StepIncrement"];
                if (stepIncrementToken != null && stepIncrementToken.Type == JTokenType.Integer)
                {
                    light.StepIncrement = (int)stepIncrementToken;
                }
            }

            return light;
        }

        public static string ConvertToJson(Light light)
        {
            // The mode goes out as a boolean rather than its number: Dimmer gives true, and
            // Switched or any other stored value gives false. ZoneID is not written.
            var obj = new
            {
                UniqueID = light.UniqueID,
                Description = light.Description,
                Type = "light",
                DeviceID = light.DeviceID,
                Dimmer = light.LightType == LightMode.Dimmer,
                MinBrightness = light.MinBrightness,
                MaxBrightness = light.MaxBrightness,
                StepIncrement = light.StepIncrement
            };

            return JsonConvert.SerializeObject(obj);
        }

        public static XElement ConvertToXml(Light light, int index)
        {
            var json = ConvertToJson(light);
            // Index 2 gives a device_2 element whose children are the JSON properties.
            var xmlDocument = JsonConvert.DeserializeXNode(json, "device_" + index);
            return xmlDocument.Root;
        }
    }
}
