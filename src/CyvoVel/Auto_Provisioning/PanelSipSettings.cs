/*
 * Reads SIP configuration from a JSON document into a new PanelSipSettings, which adds a ring
 * timeout to the inherited SipSettings values. Parse starts from a fresh instance and looks only
 * inside the top-level "SIP" object. It copies each known key only when the key's JSON type
 * matches exactly, so absent or mistyped keys leave the instance's defaults in place.
 */
using System;
using System.ComponentModel;

namespace CyvoVel.Auto_Provisioning
{
    public class PanelSipSettings : SipSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// Default kept whenever the JSON has no Integer RingTimeout under SIP.
        /// </summary>
        private RingTimeOut _RingTimeout = RingTimeOut._35;

        /// <summary>
        /// The setter passes this property's name to OnChanged as a string literal, so renaming the
        /// property means updating that literal too.
        /// </summary>
        public RingTimeOut RingTimeout { get { return _RingTimeout; } set { _RingTimeout = value; OnChanged("RingTimeout"); } }

        /// <summary>
        /// Declared with new, so it hides the inherited Parse rather than replacing it; the class
        /// named in the call decides which Parse runs.
        /// </summary>
        public static new PanelSipSettings Parse(string json)
        {
            PanelSipSettings settings = new PanelSipSettings();
            // JObject.Parse throws on malformed JSON or when the top-level value is not an object,
            // so callers get an exception rather than a default instance.
            Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Parse(json);
            if (o != null)
            {
                // A missing SIP key gives null here, and the method returns the untouched
                // defaults.
                Newtonsoft.Json.Linq.JToken sip = o["SIP"];
                if (sip != null)
                {
                    Newtonsoft.Json.Linq.JToken sip_en = sip["Sip_Enabled"];
                    // Each key is copied only when its token type matches. For example, with
                    // {"SIP":{"Sip_Enabled":"true","StunServerPort":5060}} the quoted "true" is a
                    // String token and is skipped, while 5060 is an Integer and sets
                    // StunServerPort.
                    if (sip_en != null && sip_en.Type == Newtonsoft.Json.Linq.JTokenType.Boolean)
                    {
                        settings.Sip_Enabled = (bool)sip_en;
                    }
                    Newtonsoft.Json.Linq.JToken sipregisteraddress = sip["SipRegisterAddress"];
                    if (sipregisteraddress != null && sipregisteraddress.Type == Newtonsoft.Json.Linq.JTokenType.String)
                    {
                        settings.SipRegisterAddress = (string)sipregisteraddress;
                    }
                    Newtonsoft.Json.Linq.JToken realm = sip["Realm"];
                    if (realm != null && realm.Type == Newtonsoft.Json.Linq.JTokenType.String)
                    {
                        settings.Realm = (string)realm;
                    }
                    Newtonsoft.Json.Linq.JToken outboundProxy = sip["OutboundProxy"];
                    if (outboundProxy != null && outboundProxy.Type == Newtonsoft.Json.Linq.JTokenType.String)
                    {
                        settings.OutboundProxy = (string)outboundProxy;
                    }
                    Newtonsoft.Json.Linq.JToken stunserverip = sip["StunServerIP"];
                    if (stunserverip != null && stunserverip.Type == Newtonsoft.Json.Linq.JTokenType.String)
                    {
                        settings.StunServerIP = (string)stunserverip;
                    }
                    Newtonsoft.Json.Linq.JToken stunserverport = sip["StunServerPort"];
                    // A number written with a fraction, such as 5060.0, is a Float token and fails
                    // this check.
                    if (stunserverport != null && stunserverport.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        settings.StunServerPort = (int)stunserverport;
                    }
                    Newtonsoft.Json.Linq.JToken username = sip["SipUsername"];
                    if (username != null && username.Type == Newtonsoft.Json.Linq.JTokenType.String)
                    {
                        settings.SipUsername = (string)username;
                    }
                    Newtonsoft.Json.Linq.JToken password = sip["SipPassword"];
                    if (password != null && password.Type == Newtonsoft.Json.Linq.JTokenType.String)
                    {
                        settings.SipPassword = (string)password;
                    }
                    Newtonsoft.Json.Linq.JToken calltimeout = sip["CallTimeout"];
                    if (calltimeout != null && calltimeout.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        // The integer is cast to the enum without checking that it names a defined
                        // member, so any integer is stored as a numeric enum value.
                        settings.CallTimeout = (CallTimeOut)(int)calltimeout;
                    }

                    Newtonsoft.Json.Linq.JToken ringtimeout = sip["RingTimeout"];
                    if (ringtimeout != null && ringtimeout.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        // This uses the same unchecked cast as CallTimeout: an integer that is no
                        // RingTimeOut member is still stored.
                        settings.RingTimeout = (RingTimeOut)(int)ringtimeout;
                    }
                    Newtonsoft.Json.Linq.JToken hostid_enabled = sip["Host2Id_Enabled"];
                    if (hostid_enabled != null && hostid_enabled.Type == Newtonsoft.Json.Linq.JTokenType.Boolean)
                    {
                        settings.Host2Id_Enabled = (bool)hostid_enabled;
                    }
                }
            }
            // The instance reflects only the keys that passed their type checks; everything else
            // keeps the values it had when constructed.
            return settings;
        }
    }
}
