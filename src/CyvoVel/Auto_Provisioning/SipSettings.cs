/*
 * Holds the SIP account and network parameters for a device and reads them from JSON. Each
 * property has a built-in default, so a new instance is already complete. Parse overwrites only
 * the keys that are present under the top-level "SIP" object and whose JSON type matches. Realm
 * and StunServerIP are kept as IPAddress values and exposed as strings, so only text that parses
 * as an IP address is ever stored. Setters raise PropertyChanged through OnChanged for data
 * binding.
 */
using System;
using System.Net;
using System.ComponentModel;
using Newtonsoft.Json.Linq;

namespace CyvoVel.Auto_Provisioning {
    /// <summary>
    /// Represents Sip Settings for Auto-Provisioning
    /// </summary>
    public class SipSettings : INotifyPropertyChanged {
        private bool _Sip_Enabled;
        public bool Sip_Enabled {
            get { return _Sip_Enabled; }
            set { 
                this._Sip_Enabled = value;
                this.OnChanged("Sip_Enabled");
            }
        }

        private string _SipRegisterAddress = "sip:192.168.12.40";
        public string SipRegisterAddress {
            get { return _SipRegisterAddress; }
            set {
                this._SipRegisterAddress = value;
                OnChanged("SipRegisterAddress");
            }
        }
        
        private IPAddress _Realm = IPAddress.Parse("192.168.12.40");
        public string Realm {
            get {
                return _Realm != null ? _Realm.ToString() : "0.0.0.0";
            }
            set {
                if(value == null) return;
                if (IPAddress.TryParse(value, out IPAddress address)) {
                    this._Realm = address;
                    this.OnChanged("Realm");
                }
            }
        }

        /// <summary>
        /// OutboundProxy and SipRegisterAddress are plain strings, so any text, empty included, is
        /// kept exactly as given.
        /// </summary>
        private string _OutboundProxy = "sip:";
        public string OutboundProxy {
            get { return _OutboundProxy; }
            set {
                this._OutboundProxy = value;
                this.OnChanged("OutboundProxy");
            }
        }

        /// <summary>
        /// Uses the same validation as Realm: null or unparseable text leaves the previous address
        /// in place and sends no notification.
        /// </summary>
        private IPAddress _StunServerIP = IPAddress.Parse("192.168.12.40");
        public string StunServerIP {
            get {
                return _StunServerIP != null ? _StunServerIP.ToString() : "0.0.0.0";
            }
            set {
                if(value == null) return;
                if (IPAddress.TryParse(value, out IPAddress address)) {
                    this._StunServerIP = address;
                    this.OnChanged("StunServerIP");
                }
            }
        }
        
        /// <summary>
        /// No range check is made, so any int is stored, including values outside 0 to 65535.
        /// </summary>
        private int _StunServerPort = 5060;
        public int StunServerPort {
            get { return _StunServerPort; }
            set {
                this._StunServerPort = value;
                this.OnChanged("StunServerPort");
            }
        }

        private string _SipUsername = "100";
        public string SipUsername {
            get { return _SipUsername; }
            set {
                this._SipUsername = value;
                this.OnChanged("SipUsername");
            }
        }

        private string _SipPassword = "123456";
        public string SipPassword {
            get { return _SipPassword; }
            set {
                this._SipPassword = value;
                this.OnChanged("SipPassword");
            }
        }

        private CallTimeOut _CallTimeout = CallTimeOut._300;
        public CallTimeOut CallTimeout {
            get { return _CallTimeout; }
            set {
                this._CallTimeout = value;
                OnChanged("CallTimeout");
            }
        }

        private bool _Host2Id_Enabled = true;
        public bool Host2Id_Enabled {
            get { return _Host2Id_Enabled; }
            set {
                this._Host2Id_Enabled = value;
                this.OnChanged("Host2Id_Enabled");
            }
        }        
        
        /// <summary>
        /// Parse from Json
        /// </summary>
        /// <param name="json">Json content</param>
        /// <returns><see cref="SipSettings">SipSettings</see></returns>
        public static SipSettings Parse(string json) {
            // Begins from defaults, so a key that is missing or has the wrong JSON type keeps its
            // default. For example, {"SIP":{"StunServerPort":"3478"}} keeps 5060 because the value
            // is a String token.
            SipSettings Data = new SipSettings();
            // Malformed JSON or a non-object root throws from JObject.Parse. Key lookups below are
            // case-sensitive, so "sip" would not match "SIP".
            JObject obj = JObject.Parse(json);
            if (obj != null) {
                JToken sipToken = obj["SIP"];
                if (sipToken != null) {
                    JToken token;
                        //Sip_Enabled: boolean
                    token = sipToken["Sip_Enabled"];
                    if (token != null) {
                        // Each key is read only when its token type matches, so a JSON null or a
                        // mistyped value is skipped instead of throwing on the cast.
                        if (token.Type == JTokenType.Boolean) {
                            Data.Sip_Enabled = (bool)token;
                        }
                    }
                        //SipRegisterAddress: string
                    token = sipToken["SipRegisterAddress"];
                    if (token != null) {
                        if (token.Type == JTokenType.String) {
                            Data.SipRegisterAddress = (string)token;
                        }
                    }
                        //Realm: string
                    token = sipToken["Realm"];
                    if (token != null) {
                        if (token.Type == JTokenType.String) {
                            // Assignment goes through the Realm setter, so a string that is not an
                            // IP address is dropped and the default stays.
                            Data.Realm = (string)token;
                        }
                    }
                        //OutboundProxy: string
                    token = sipToken["OutboundProxy"];
                    if (token != null) {
                        if (token.Type == JTokenType.String) {
                            Data.OutboundProxy = (string)token;
                        }
                    }
                        //StunServerIP: string
                    token = sipToken["StunServerIP"];
                    if (token != null) {
                        if (token.Type == JTokenType.String) {
                            Data.StunServerIP = (string)token;
                        }
                    }
                        //StunServerPort: int
                    token = sipToken["StunServerPort"];
                    if (token != null) {
                        // JTokenType.Integer excludes floats, so a value such as 5060.0 is ignored
                        // rather than truncated.
                        if (token.Type == JTokenType.Integer) {
                            Data.StunServerPort = (int)token;
                        }
                    }
                        //SipUsername: string
                    token = sipToken["SipUsername"];
                    if (token != null) {
                        if (token.Type == JTokenType.String) {
                            Data.SipUsername = (string)token;
                        }
                    }
                        //SipPassword: string
                    token = sipToken["SipPassword"];
                    if (token != null) {
                        if (token.Type == JTokenType.String) {
                            Data.SipPassword = (string)token;
                        }
                    }
                        //CallTimeout: int
                    token = sipToken["CallTimeout"];
                    if (token != null) {
                        if (token.Type == JTokenType.Integer) {
                            // The integer becomes the enum value directly with no Enum.IsDefined
                            // check, so a number that matches no CallTimeOut member is still
                            // stored.
                            Data.CallTimeout = (CallTimeOut)(int)token;
                        }
                    }
                        //Host2Id_Enabled: boolean
                    token = sipToken["Host2Id_Enabled"];
                    if (token != null) {
                        if (token.Type == JTokenType.Boolean) {
                            Data.Host2Id_Enabled = (bool)token;
                        }
                    }
                }
            }

            return Data;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        internal void OnChanged(string prop) {
            // Events raised inside Parse reach no handler, because the instance is not returned
            // until every key has been read.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
