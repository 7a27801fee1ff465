/*
 * Holds a device's description, unique id, zone number and device number, and raises
 * PropertyChanged with the property's name on every set, even when the value is unchanged. Parse
 * builds a device from JSON object text and copies only those fields whose token type matches.
 * Missing or mistyped fields keep their defaults: an empty description, a fresh GUID string, and
 * zero for both numbers. Parse assigns through the setters, but no handler can be attached to the
 * new object yet, so parsing raises no events.
 */
using System;
using System.ComponentModel;

namespace CyvoVel.Auto_Provisioning.Smart
{
    public class SmartDevice : INotifyPropertyChanged
    {
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                _description = value;
                OnChanged("Description");
            }
        }

        public string UniqueID
        {
            get
            {
                return _uniqueID;
            }

            set
            {
                _uniqueID = value;
                OnChanged("UniqueID");
            }
        }

        int _zoneID;
        public int ZoneID
        {
            get
            {
                return _zoneID;
            }

            set
            {
                _zoneID = value;
                OnChanged("ZoneID");
            }
        }

        int _deviceID;
        public int DeviceID
        {
            get
            {
                return _deviceID;
            }

            set
            {
                _deviceID = value;
                OnChanged("DeviceID");
            }
        }

        private string _description = string.Empty;
        /// <summary>
        /// Each new instance gets its own GUID string here, and Parse overwrites it only when the
        /// JSON holds a string UniqueID.
        /// </summary>
        private string _uniqueID = GenerateUniqueId();

        private static string GenerateUniqueId()
        {
            return Guid.NewGuid().ToString();
        }

        public static SmartDevice Parse(string json)
        {
            SmartDevice r = new SmartDevice();
            // JObject.Parse throws on malformed text or when the root is not an object, such as an
            // array.
            Newtonsoft.Json.Linq.JObject jo = Newtonsoft.Json.Linq.JObject.Parse(json);
            if (jo != null)
            {
                Newtonsoft.Json.Linq.JToken jtoken = null;
                if (jo.TryGetValue("Description", out jtoken))
                {
                    // A non-string token such as a number or null is skipped, and the default
                    // value stays in place.
                    if (jtoken != null && jtoken.Type == Newtonsoft.Json.Linq.JTokenType.String)
                    {
                        r.Description = (string)jtoken;
                    }
                }
                if (jo.TryGetValue("UniqueID", out jtoken))
                {
                    if (jtoken != null && jtoken.Type == Newtonsoft.Json.Linq.JTokenType.String)
                    {
                        r.UniqueID = (string)jtoken;
                    }
                }
                if (jo.TryGetValue("ZoneID", out jtoken))
                {
                    // Only integer tokens are taken, so "ZoneID": "5" and "ZoneID": 5.0 both leave
                    // ZoneID at 0.
                    if (jtoken != null && jtoken.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        r.ZoneID = (int)jtoken;
                    }
                }
                if (jo.TryGetValue("DeviceID", out jtoken))
                {
                    if (jtoken != null && jtoken.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        r.DeviceID = (int)jtoken;
                    }
                }
            }
            return r;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        internal void OnChanged(string prop)
        {
            // With no subscribers the handler is null and the change goes unannounced.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
