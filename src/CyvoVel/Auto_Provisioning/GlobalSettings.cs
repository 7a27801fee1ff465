/*
 * Holds one site's global provisioning options as bindable properties and builds them from a JSON
 * object. Parse starts from a new instance's field defaults. It then copies each recognized key
 * through the matching property setter, so the IP setters check address strings and every
 * assignment raises PropertyChanged. Three addresses are kept as parsed IPAddress objects and
 * exposed as strings, while the rest are stored as given. Nothing checks related values against
 * each other, such as the door options or the camera feed count and list. ProvisionList uses Parse
 * for its GlobalSettings object and for each DeploymentProfile entry.
 */
namespace CyvoVel.Auto_Provisioning
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Net;
    using System.Windows.Controls;

    /// <summary>
    /// Flat settings bag bound by an editing screen. Every setter raises PropertyChanged with its
    /// own property name, even when the value is unchanged, so renaming a property means renaming
    /// the string in its setter too.
    /// </summary>
    public class GlobalSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// None of these flags has an initializer, so each starts false and stays false when the
        /// JSON lacks a boolean for it. EnableDoorUnlock is declared separately and defaults to
        /// true.
        /// </summary>
        private bool _EnableConciergeFeatures, _EnableWebPortal,
            _EnableFcuControl,
            _QuickCall, _DoorMonitoring, _DirectUnlock,
            _WiFiEnabled, _CloudControl,
            _EnableNtpAsConcierge,
            _EnableMultipleDeploymentProfile,
            _EnableConfigurationProfile;


        /// <summary>
        /// Used when the JSON has no integer DirectUnlock_PanelIndex.
        /// </summary>
        private int _directUnlock_PanelIndex = 1;
        /// <summary>
        /// Any int is stored, including zero and negatives. Parse sets it only from an integer
        /// token, and an integer outside the int range throws there and aborts the whole parse.
        /// </summary>
        public int DirectUnlock_PanelIndex
        {
            get
            {
                return _directUnlock_PanelIndex;
            }
            set
            {
                _directUnlock_PanelIndex = value;
                OnChanged("DirectUnlock_PanelIndex");
            }
        }

        /// <summary>
        /// Gate is the value kept when the JSON lacks an integer DirectUnlock_PanelMode.
        /// </summary>
        private ObviFen.DnakeHeartbeat.PanelType _directUnlock_PanelMode = ObviFen.DnakeHeartbeat.PanelType.Gate;
        public ObviFen.DnakeHeartbeat.PanelType DirectUnlock_PanelMode
        {
            get
            {
                return _directUnlock_PanelMode;
            }
            set
            {
                _directUnlock_PanelMode = value;
                OnChanged("DirectUnlock_PanelMode");
            }
        }


        /// <summary>
        /// Parse casts a JSON integer straight to this enum, so these numbers are the stored form
        /// and must not be renumbered. The Description texts are only for display.
        /// </summary>
        public enum DoorUnlockOptions
        {
            [Description("Quick Call")]
            QuickCall = 0,
            [Description("Door Monitoring")]
            DoorMonitoring = 1,
            [Description("Direct Unlock")]
            DirectUnlock = 2
        }


        /// <summary>
        /// DoorMonitoring is kept when the JSON has no integer DoorUnlockOption. The QuickCall,
        /// DoorMonitoring and DirectUnlock booleans below are read from their own keys, and nothing
        /// in this class keeps them in step with this value.
        /// </summary>
        private DoorUnlockOptions _DoorUnlockOption = DoorUnlockOptions.DoorMonitoring;
        public DoorUnlockOptions DoorUnlockOption
        {
            get
            {
                return _DoorUnlockOption;
            }
            set
            {
                _DoorUnlockOption = value;
                OnChanged("DoorUnlockOption");
            }
        }


        /// <summary>
        /// Maps a display name to its short module code. It is fixed and separate from Modules,
        /// which starts empty and is filled only from JSON.
        /// </summary>
        internal Dictionary<string, string> ModuleList = new Dictionary<string, string>()
        {
            { "Door Entry", "DE" },
            { "Lighting Control", "LC" },
            { "Scene Control Only", "LC_SC" },
            { "Climate Control", "CC" },
            { "Blind Control", "BC" },
            { "Energy Management", "EM" }
        };
        /// <summary>
        /// Assigning a new dictionary raises Modules. Adding or removing entries through the getter
        /// changes the same instance without any event.
        /// </summary>
        private Dictionary<string, string> _Modules = new Dictionary<string, string>();


        public Dictionary<string, string> Modules
        {
            get
            {
                return _Modules;
            }
            set
            {
                _Modules = value;
                OnChanged("Modules");
            }
        }


        /// <summary>
        /// Kept when the JSON has no string SiteID.
        /// </summary>
        private string _SiteID = "upgrade";

        public string SiteID
        {
            get
            {
                return _SiteID;
            }
            set
            {
                _SiteID = value;
                OnChanged("SiteID");
            }
        }


        /// <summary>
        /// Empty until the JSON supplies a string CustomIcon. The text is stored as given.
        /// </summary>
        private string _CustomIcon = "";
        public string CustomIcon
        {
            get
            {
                return _CustomIcon;
            }
            set
            {
                _CustomIcon = value;
                OnChanged("CustomIcon");
            }
        }

        public bool EnableConciergeFeatures
        {
            get
            {
                return _EnableConciergeFeatures;
            }
            set
            {
                _EnableConciergeFeatures = value;
                OnChanged("EnableConciergeFeatures");
            }
        }

        public bool EnableWebPortal
        {
            get
            {
                return _EnableWebPortal;
            }
            set
            {
                _EnableWebPortal = value;
                OnChanged("EnableWebPortal");
            }
        }

        public bool EnableFcuControl
        {
            get
            {
                return _EnableFcuControl;
            }
            set
            {
                _EnableFcuControl = value;
                OnChanged("EnableFcuControl");
            }
        }


        /// <summary>
        /// QuickCall, DoorMonitoring and DirectUnlock are independent flags, so more than one, or
        /// none, may be true at the same time.
        /// </summary>
        public bool QuickCall
        {
            get
            {
                return _QuickCall;
            }
            set
            {
                _QuickCall = value;
                OnChanged("QuickCall");
            }
        }

        public bool DoorMonitoring
        {
            get
            {
                return _DoorMonitoring;
            }
            set
            {
                _DoorMonitoring = value;
                OnChanged("DoorMonitoring");
            }
        }

        public bool DirectUnlock
        {
            get
            {
                return _DirectUnlock;
            }
            set
            {
                _DirectUnlock = value;
                OnChanged("DirectUnlock");
            }
        }

        /// <summary>
        /// Defaults to true, unlike the other flags, so a file without a boolean EnableDoorUnlock
        /// loads with it on.
        /// </summary>
        private bool _enableDoorUnlock = true;
        public bool EnableDoorUnlock
        {
            get => _enableDoorUnlock;
            set
            {
                _enableDoorUnlock = value;
                OnChanged("EnableDoorUnlock");
            }
        }

        private bool _enableDigiLuxPassThru = false;
        public bool EnableDigiLuxPassThru
        {
            get => _enableDigiLuxPassThru;
            set
            {
                _enableDigiLuxPassThru = value;
                OnChanged("EnableDigiLuxPassThru");
            }
        }

        public bool WiFiEnabled
        {
            get
            {
                return _WiFiEnabled;
            }
            set
            {
                _WiFiEnabled = value;
                OnChanged("WiFiEnabled");
            }
        }

        public bool CloudControl
        {
            get
            {
                return _CloudControl;
            }
            set
            {
                _CloudControl = value;
                OnChanged("CloudControl");
            }
        }

        /// <summary>
        /// Stored as free text with no address check, unlike the IP properties below.
        /// </summary>
        private string _WebPortalAddress = "";
        public string WebPortalAddress
        {
            get
            {
                return _WebPortalAddress;
            }
            set
            {
                _WebPortalAddress = value;
                OnChanged("WebPortalAddress");
            }
        }

        /// <summary>
        /// Kept when the JSON has no string QuickCallAddress. The value is plain text and is never
        /// parsed, so any string, including an empty one, replaces it.
        /// </summary>
        private string _QuickCallAddress = "sip:911@192.168.0.2";
        public string QuickCallAddress
        {
            get
            {
                return _QuickCallAddress;
            }
            set
            {
                _QuickCallAddress = value;
                OnChanged("QuickCallAddress");
            }
        }

        private IPAddress _ConciergeIP = new IPAddress(0);

        /// <summary>
        /// The getter returns the parsed address's own text form rather than the text that was
        /// typed. A bound field may therefore show different text after a successful set.
        /// </summary>
        public string ConciergeIP
        {
            get
            {
                return (_ConciergeIP != null) ? _ConciergeIP.ToString() : "0.0.0.0";
            }
            set
            {
                // Null is ignored and keeps the previous address.
                if (value == null)
                    return;

                // Keeps the previous address unless the text parses; notifies only on success. IPv6 and short
                // numeric forms are accepted, for example "10" becomes 0.0.0.10.
                if (IPAddress.TryParse(value, out IPAddress address))
                {
                    this._ConciergeIP = address;
                    OnChanged("ConciergeIP");
                }
            }
        }

        /// <summary>
        /// Follows the same rules as ConciergeIP. Null and unparsable text keep the previous
        /// address, and only a successful parse raises FcuServerIP.
        /// </summary>
        private IPAddress _FcuServerIP = new IPAddress(0);

        public string FcuServerIP
        {
            get
            {
                return (_FcuServerIP != null) ? _FcuServerIP.ToString() : "0.0.0.0";
            }
            set
            {
                if (value == null)
                    return;

                if (IPAddress.TryParse(value, out IPAddress address))
                {
                    this._FcuServerIP = address;
                    OnChanged("FcuServerIP");
                }
            }
        }

        /// <summary>
        /// Same rules as ConciergeIP and FcuServerIP, raising FcuControllerIP only when the text
        /// parses.
        /// </summary>
        private IPAddress _FcuControllerIP = new IPAddress(0);

        public string FcuControllerIP
        {
            get
            {
                return (_FcuControllerIP != null) ? _FcuControllerIP.ToString() : "0.0.0.0";
            }
            set
            {
                if (value == null)
                    return;

                if (IPAddress.TryParse(value, out IPAddress address))
                {
                    this._FcuControllerIP = address;
                    OnChanged("FcuControllerIP");
                }
            }
        }

        public bool EnableNtpAsConcierge
        {
            get
            {
                return _EnableNtpAsConcierge;
            }
            set
            {
                _EnableNtpAsConcierge = value;
                OnChanged("EnableNtpAsConcierge");
            }
        }

        /// <summary>
        /// Kept when the JSON has no string NTP. Any string, including an empty one, replaces it
        /// without a check.
        /// </summary>
        private string _NTP = "2.android.pool.ntp.org";

        public string NTP
        {
            get
            {
                return _NTP;
            }
            set
            {
                _NTP = value;
                OnChanged("NTP");
            }
        }

        /// <summary>
        /// Stored separately from SecondaryCameraFeeds. Neither this setter nor Parse makes it
        /// equal the list's Count, so a file with a count of 2 and three feeds keeps both values as
        /// read.
        /// </summary>
        private int _SecondaryCameraFeedsCount = 0;
        public int SecondaryCameraFeedsCount
        {
            get
            {
                return _SecondaryCameraFeedsCount;
            }
            set
            {
                _SecondaryCameraFeedsCount = value;
                OnChanged("SecondaryCameraFeedsCount");
            }
        }

        /// <summary>
        /// Replacing the list raises SecondaryCameraFeeds, but adding to or removing from the
        /// returned list raises nothing.
        /// </summary>
        private List<string> _SecondaryCameraFeeds = new List<string>();
        public List<string> SecondaryCameraFeeds
        {
            get
            {
                return _SecondaryCameraFeeds;
            }
            set
            {
                _SecondaryCameraFeeds = value;
                OnChanged("SecondaryCameraFeeds");
            }
        }

        public bool EnableMultipleDeploymentProfile
        {
            get
            {
                return _EnableMultipleDeploymentProfile;
            }
            set
            {
                _EnableMultipleDeploymentProfile = value;
                OnChanged("EnableMultipleDeploymentProfile");
            }
        }

        public bool EnableConfigurationProfile
        {
            get
            {
                return _EnableConfigurationProfile;
            }
            set
            {
                _EnableConfigurationProfile = value;
                OnChanged("EnableConfigurationProfile");
            }
        }

        private string _description = string.Empty;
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

        /// <summary>
        /// Zero when the JSON has no integer DeploymentProfileID. The screen and door entries that
        /// ProvisionList parses carry an integer with the same name.
        /// </summary>
        private int _deploymentProfileId = 0;
        public int DeploymentProfileID
        {
            get
            {
                return _deploymentProfileId;
            }
            set
            {
                _deploymentProfileId = value;
                OnChanged("DeploymentProfileID");
            }
        }


        /// <summary>
        /// Starts from the defaults of a new instance. A key is applied only when its JSON token
        /// has the expected type, so a key that is missing, null or of another type keeps its
        /// default. Malformed JSON, or a root that is not an object, throws from JObject.Parse.
        /// </summary>
        public static GlobalSettings Parse(string json)
        {
            // A fresh instance has no PropertyChanged handlers yet, so the setter calls below
            // raise events that no one receives.
            GlobalSettings GSOut = new GlobalSettings();
            JObject gs = JObject.Parse(json);
            if (gs != null)
            {
                JToken Value;

                Value = gs["ConciergeIP"];
                if (Value?.Type == JTokenType.String) { GSOut.ConciergeIP = (string)Value; }

                // A Boolean token means a JSON true or false literal. A string "true" or a number
                // 1 is skipped, and the flag keeps its default.
                Value = gs["EnableConciergeFeatures"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.EnableConciergeFeatures = (bool)Value; }
                Value = gs["EnableWebPortal"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.EnableWebPortal = (bool)Value; }

                Value = gs["EnableNtpAsConcierge"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.EnableNtpAsConcierge = (bool)Value; }

                Value = gs["NTP"];
                // An empty NTP string is a String token, so it replaces the default host.
                if (Value?.Type == JTokenType.String) { GSOut.NTP = (string)Value; }

                Value = gs["EnableDigiLuxPassThru"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.EnableDigiLuxPassThru = (bool)Value; }

                Value = gs["WiFiEnabled"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.WiFiEnabled = (bool)Value; }
                Value = gs["CloudControl"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.CloudControl = (bool)Value; }

                // EnableDoorUnlock changes only when the key holds a boolean literal, so a missing
                // or mistyped key leaves it on.
                Value = gs["EnableDoorUnlock"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.EnableDoorUnlock = (bool)Value; }
                Value = gs["QuickCall"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.QuickCall = (bool)Value; }
                Value = gs["DirectUnlock"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.DirectUnlock = (bool)Value; }
                Value = gs["DoorMonitoring"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.DoorMonitoring = (bool)Value; }

                Value = gs["QuickCallAddress"];
                if (Value?.Type == JTokenType.String) { GSOut.QuickCallAddress = (string)Value; }

                Value = gs["WebPortalAddress"];
                if (Value?.Type == JTokenType.String) { GSOut.WebPortalAddress = (string)Value; }

                Value = gs["SiteID"];
                if (Value?.Type == JTokenType.String) { GSOut.SiteID = (string)Value; }

                Value = gs["CustomIcon"];
                if (Value?.Type == JTokenType.String) { GSOut.CustomIcon = (string)Value; }

                // Number and boolean values convert to strings. A nested object or array value
                // makes ToObject throw. That error is swallowed and Modules stays empty.
                Value = gs["Modules"];
                if(Value?.Type == JTokenType.Object)
                {
                    try {
                        GSOut.Modules = Value.ToObject<Dictionary<string, string>>(); }
                    catch { }
                }

                Value = gs["EnableMultipleDeploymentProfile"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.EnableMultipleDeploymentProfile = (bool)Value; }

                Value = gs["EnableConfigurationProfile"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.EnableConfigurationProfile = (bool)Value; }
                Value = gs["Description"];
                if (Value?.Type == JTokenType.String) { GSOut.Description = (string)Value; }
                Value = gs["DeploymentProfileID"];
                // Needs a JSON integer token, so 3.0 or "3" is skipped. An integer beyond the int
                // range throws an OverflowException from the cast and aborts the whole parse.
                if (Value?.Type == JTokenType.Integer) { GSOut.DeploymentProfileID = (int)Value; }

                Value = gs["DoorUnlockOption"];
                // The enum cast has no range check, so for example 7 is stored as an unnamed
                // DoorUnlockOptions value.
                if (Value?.Type == JTokenType.Integer) { GSOut.DoorUnlockOption = (DoorUnlockOptions)(int)Value; }
                Value = gs["DirectUnlock_PanelIndex"];
                if (Value?.Type == JTokenType.Integer) { GSOut.DirectUnlock_PanelIndex = (int)Value; }
                Value = gs["DirectUnlock_PanelMode"];
                // Takes the raw integer as stored, with the same lack of range check as
                // DoorUnlockOption.
                if (Value?.Type == JTokenType.Integer) { GSOut.DirectUnlock_PanelMode = (ObviFen.DnakeHeartbeat.PanelType)(int)Value; }

                Value = gs["SecondaryCameraFeedsCount"];
                // Negative counts are stored as read. An integer beyond the int range throws here
                // in the same way as for DeploymentProfileID.
                if (Value?.Type == JTokenType.Integer) { GSOut.SecondaryCameraFeedsCount = (int)Value; }
                Value = gs["SecondaryCameraFeeds"];
                // Unlike Modules, this ToObject call has no try around it, so an array that holds
                // objects or nested arrays throws out of Parse. Number and boolean elements become
                // strings, and JSON null elements become null entries.
                if (Value?.Type == JTokenType.Array) { GSOut.SecondaryCameraFeeds = Value.ToObject<List<string>>(); }
                Value = gs["EnableFcuControl"];
                if (Value?.Type == JTokenType.Boolean) { GSOut.EnableFcuControl = (bool)Value; }

                Value = gs["FcuServerIP"];
                if (Value?.Type == JTokenType.String) { GSOut.FcuServerIP = (string)Value; }

                Value = gs["FcuControllerIP"];
                if (Value?.Type == JTokenType.String) { GSOut.FcuControllerIP = (string)Value; }

            }

            // Keys not read above are ignored. Every skipped or rejected key leaves its field at
            // the new instance's default.
            return GSOut;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// WPF bindings match on this string, so it must equal the property name exactly.
        /// </summary>
        internal void OnChanged(string prop)
        {
            // Only handlers attached at the moment of the call receive the name. With none
            // attached, the call does nothing.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
