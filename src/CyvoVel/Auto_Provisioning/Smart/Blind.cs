/*
 * Builds Blind devices from JSON and writes them back out as JSON or as an XML element. Parse gets
 * the shared device fields from SmartDevice.Parse and then reads the blind-specific ones, keeping
 * defaults for anything absent or of the wrong type. ConvertToXml goes through ConvertToJson, so
 * both outputs carry the same fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Xml.Linq;

namespace CyvoVel.Auto_Provisioning.Smart
{
    public class Blind : SmartDevice, INotifyPropertyChanged
    {
        internal const int MAX_BLINDS = 32;

        public enum BlindDirectionModeEnum
        {
            Vertical,
            Horizontal
        }

        private bool _isWindow = false;
        private BlindDirectionModeEnum _blindDirectionMode;

        public bool IsWindow
        {
            get { return _isWindow; }
            set
            {
                _isWindow = value;
                OnChanged("IsWindow");
            }
        }

        public BlindDirectionModeEnum BlindDirectionMode
        {
            get { return _blindDirectionMode; }
            set
            {
                _blindDirectionMode = value;
                OnChanged("BlindDirectionMode");
            }
        }

        /// <summary>
        /// JObject.Parse throws if the text is not a JSON object, so a non-null result always
        /// reaches the field copies. SmartDevice.Parse then reads the same text a second time for
        /// the four shared fields.
        /// </summary>
        public static Blind Parse(string json)
        {
            var blind = new Blind();
            var jObject = JObject.Parse(json);
            if (jObject != null)
            {
                var device = SmartDevice.Parse(json);
                blind.Description = device.Description;
                blind.DeviceID = device.DeviceID;
                blind.UniqueID = device.UniqueID;
                blind.ZoneID = device.ZoneID;

                // A missing key, or a non-boolean value such as "true" written as a string, leaves
                // IsWindow false.
                JToken isWindowToken = jObject["IsWindow"];
                if (isWindowToken != null && isWindowToken.Type == JTokenType.Boolean)
                {
                    blind.IsWindow = (bool)isWindowToken;
                }

                JToken blindDirectionModeToken = jObject["BlindDirectionMode"];
                if (blindDirectionModeToken != null && blindDirectionModeToken.Type == JTokenType.Integer)
                {
                    // Only numbers that name a member are taken: 1 gives Horizontal, while 5
                    // leaves the default Vertical.
                    if (Enum.IsDefined(typeof(BlindDirectionModeEnum), (int)blindDirectionModeToken))
                    {
                        blind.BlindDirectionMode = (BlindDirectionModeEnum)(int)blindDirectionModeToken;
                    }
                }
            }

            return blind;
        }

        public static string ConvertToJson(Blind blind)
        {
            // ZoneID is read by Parse but not written here. The mode goes out as its number, so
            // Horizontal is written as 1.
            var obj = new
            {
                UniqueID = blind.UniqueID,
                Description = blind.Description,
                Type = "blind",
                DeviceID = blind.DeviceID,
                IsWindow = blind.IsWindow,
                BlindDirectionMode = (int)blind.BlindDirectionMode
            };

            return JsonConvert.SerializeObject(obj);
        }

        public static XElement ConvertToXml(Blind blind, int index)
        {
            var json = ConvertToJson(blind);
            // The JSON's properties become child elements under a root named from the index, so
            // index 3 gives a device_3 element holding UniqueID, Description and the rest.
            var xmlDocument = JsonConvert.DeserializeXNode(json, "device_" + index);
            return xmlDocument.Root;
        }
    }
}
