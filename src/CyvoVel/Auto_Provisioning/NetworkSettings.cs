/*
 * Holds one device's network configuration behind string properties that validate on set and raise
 * PropertyChanged, so a bound view sees each accepted edit. Addresses are stored as
 * PhysicalAddress and IPAddress objects. The getters format them, and the setters parse them,
 * ignoring null or unparseable input so the previous value stays. Parse builds an instance from a
 * JSON "Network" member by sending each field through those same setters, so loaded text gets the
 * same checks as user input.
 */
namespace CyvoVel.Auto_Provisioning
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Net.NetworkInformation;
    
    public class NetworkSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Every address field starts as a zero value rather than null, so a fresh instance formats
        /// without touching the getters' null fallback.
        /// </summary>
        private PhysicalAddress _MAC = new PhysicalAddress(new byte[6]);
        private IPAddress _IP = new IPAddress(0);
        private IPAddress _Mask = new IPAddress(0);
        private IPAddress _Gateway = new IPAddress(0);
        private IPAddress _DNS = new IPAddress(0);

        private bool _DHCP_Enabled { get; set; }

        public bool DHCP_Enabled
        {
            get
            {
                return _DHCP_Enabled;
            }
            set
            {
                _DHCP_Enabled = value;
                OnChanged("DHCP_Enabled");
            }
        }

        public string MAC
        {
            get
            {
                // Formats the bytes as uppercase hex pairs joined by colons: bytes 0x0A and 0x1B
                // give "0A:1B". The setter's no-change check compares against this exact form.
                byte[] macBytes = _MAC.GetAddressBytes();
                return BitConverter.ToString(macBytes).Replace('-', ':');
            }
            set
            {
                if (value == null)
                    return;
                
                // Only an exact match with the formatted form skips the update. Lowercase or
                // dash-separated input for the same address is still parsed again and raises MAC.
                if (MAC == value)
                    return;

                var parsed = value.Split(new char[] { ':', '-', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                PhysicalAddress physical;
                // Six separated groups pass straight on. Any other split must add up to 12
                // characters, such as "AABBCCDDEEFF" as one group, so empty input and inputs of
                // other lengths are dropped here.
                if(parsed.Length != 6)
                {
                    int totalChars = 0;
                    for (int i = 0; i < parsed.Length; i++)
                        totalChars += parsed[i].Length;
                    if (totalChars != 12)
                        return;
                }
                
                // Groups are uppercased and joined without separators before parsing, so lowercase
                // hex is accepted the same as uppercase.
                for (int i = 0; i < parsed.Length; i++)
                    parsed[i] = parsed[i].ToUpper();
                
                try
                {
                    physical = PhysicalAddress.Parse(string.Join("", parsed));
                    // A result equal to PhysicalAddress.None, or a parse exception from non-hex
                    // text, leaves the old MAC in place and raises no event.
                    if (PhysicalAddress.None.Equals(physical))
                        return;
                }
                catch
                {
                    return;
                }
                
                _MAC = physical;
                
                OnChanged("MAC");
            }
        }

        public string IP
        {
            get
            {
                return (_IP != null) ? _IP.ToString() : "0.0.0.0";
            }
            set
            {
                if (value == null)
                    return;

                // Any form IPAddress.TryParse accepts is stored, IPv6 included. The event fires
                // even when the new address equals the old one, and Mask, Gateway and DNS follow
                // the same pattern.
                if (IPAddress.TryParse(value, out IPAddress address))
                {
                    this._IP = address;
                    OnChanged("IP");
                }
            }
        }

        public string Mask
        {
            get
            {
                return (_Mask != null) ? _Mask.ToString() : "0.0.0.0";
            }
            set
            {
                if (value == null)
                    return;

                if (IPAddress.TryParse(value, out IPAddress address))
                {
                    this._Mask = address;
                    OnChanged("Mask");
                }
            }
        }

        public string Gateway
        {
            get
            {
                return (_Gateway != null) ? _Gateway.ToString() : "0.0.0.0";
            }
            set
            {
                if (value == null)
                    return;

                if (IPAddress.TryParse(value, out IPAddress address))
                {
                    this._Gateway = address;
                    OnChanged("Gateway");
                }
            }
        }

        public string DNS
        {
            get
            {
                return (_DNS != null) ? _DNS.ToString() : "0.0.0.0";
            }
            set
            {
                if (value == null)
                    return;

                if (IPAddress.TryParse(value, out IPAddress address))
                {
                    this._DNS = address;
                    OnChanged("DNS");
                }
            }
        }

        public static NetworkSettings Parse(string json)
        {
            // Starts from defaults, so any key that is missing, has another JSON type, or is
            // rejected by a setter keeps its default value. Malformed JSON throws from
            // JObject.Parse.
            NetworkSettings GSOut = new NetworkSettings();
            JObject gs = JObject.Parse(json);
            if (gs != null)
            {
                JToken Value, NetSetting;
                
                // Only the "Network" member is read, which lets ProvisionList pass a whole screen
                // or door record that nests its network block under that name.
                NetSetting = gs["Network"];
                if (NetSetting != null)
                {
                    Value = NetSetting["DHCP_Enabled"];
                    if (Value?.Type == JTokenType.Boolean) { GSOut.DHCP_Enabled = (bool)Value; }

                    Value = NetSetting["MAC"];
                    if (Value?.Type == JTokenType.String) { GSOut.MAC = (string)Value; }

                    Value = NetSetting["IP"];
                    if (Value?.Type == JTokenType.String) { GSOut.IP = (string)Value; }

                    Value = NetSetting["Mask"];
                    if (Value?.Type == JTokenType.String) { GSOut.Mask = (string)Value; }

                    Value = NetSetting["Gateway"];
                    if (Value?.Type == JTokenType.String) { GSOut.Gateway = (string)Value; }

                    Value = NetSetting["DNS"];
                    if (Value?.Type == JTokenType.String) { GSOut.DNS = (string)Value; }
                }
            }

            return GSOut;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        internal void OnChanged(string prop)
        {
            // Events raised while Parse fills a new instance reach no handler, since nothing can
            // have subscribed yet.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
