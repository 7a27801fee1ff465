/*
 * Represents a whole provisioning project: global settings, lists of deployment and configuration
 * profiles, and per-screen and per-door settings, each raising PropertyChanged when replaced.
 * ConvertToJson writes the project with Json.NET, and Parse reads it back by hand instead of
 * deserializing it directly. Parse hands each record's JSON text to the settings classes' own
 * Parse methods. Screen and door records are rebuilt from several of those parsers, all fed the
 * same record text, plus a few ID fields read here.
 */
namespace CyvoVel.Auto_Provisioning
{
    using CyvoVel.Auto_Provisioning.Smart;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows;

    public class ProvisionList : INotifyPropertyChanged
    {
        /// <summary>
        /// This field is internal, so Json.NET's default serialization leaves it out. It holds only
        /// the version read by Parse, while saving writes SoftwareVersion.
        /// </summary>
        internal string _loadedSoftwareVersion;

        public string SoftwareVersion
        {
            get
            {
                // The version is read from the executing assembly's file version resource on every
                // call. Because the property is public, it is the version ConvertToJson writes
                // into the saved project.
                Assembly assembly = Assembly.GetExecutingAssembly();
                System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
                string assemblyVersion = fileVersionInfo.ProductVersion;

                return assemblyVersion;
            }
        }

        private GlobalSettings _globalSettings;
        public GlobalSettings GlobalSettings
        {
            get
            {
                return _globalSettings;
            }
            set
            {
                _globalSettings = value;
                OnChanged("GlobalSettings");
            }
        }

        private List<GlobalSettings> _deploymentProfile;
        public List<GlobalSettings> DeploymentProfile
        {
            get
            {
                return _deploymentProfile;
            }
            set
            {
                _deploymentProfile = value;
                OnChanged("DeploymentProfile");
            }
        }

        private List<ConfigurationSettings> _configurationProfile;
        public List<ConfigurationSettings> ConfigurationProfile
        {
            get
            {
                return _configurationProfile;
            }
            set
            {
                _configurationProfile = value;
                OnChanged("ConfigurationProfile");
            }
        }

        private List<ScreenLocalSettings> _screenSettings;
        public List<ScreenLocalSettings> ScreenSettings
        {
            get
            {
                return _screenSettings;
            }
            set
            {
                _screenSettings = value;
                OnChanged("ScreenSettings");
            }
        }

        private List<DoorLocalSettings> _doorSettings;
        public List<DoorLocalSettings> DoorSettings
        {
            get
            {
                return _doorSettings;
            }
            set
            {
                _doorSettings = value;
                OnChanged("DoorSettings");
            }
        }
        
        public ProvisionList()
        {
            // Every list is created non-null so Parse can add to them directly, and a new project
            // serializes as empty arrays rather than nulls.
            this.GlobalSettings = new GlobalSettings();
            ScreenSettings = new List<ScreenLocalSettings>();
            DoorSettings = new List<DoorLocalSettings>();
            DeploymentProfile = new List<GlobalSettings>();
            ConfigurationProfile = new List<ConfigurationSettings>();
        }

        /// <summary>
        /// The project as saved: every list with its settings, as the settings classes' Parse
        /// methods read them back.
        /// </summary>
        public static string ConvertToJson(ProvisionList list)
        {
            return JsonConvert.SerializeObject(list, Formatting.Indented);
        }

        /// <summary>
        /// Reads a saved project through the settings classes' Parse methods. A list that is
        /// missing, or not an array, stays empty; the file's SoftwareVersion is kept in
        /// _loadedSoftwareVersion. Malformed JSON throws from JObject.Parse.
        /// </summary>
        public static ProvisionList Parse(string json)
        {
            ProvisionList list = new ProvisionList();
            JObject obj = JObject.Parse(json);

            JToken token = obj["SoftwareVersion"];
            // A missing or non-string version leaves the field null.
            if (token?.Type == JTokenType.String) { list._loadedSoftwareVersion = (string)token; }

            token = obj["GlobalSettings"];
            // A GlobalSettings block that is absent or not an object keeps the default instance
            // from the constructor.
            if (token?.Type == JTokenType.Object) { list.GlobalSettings = GlobalSettings.Parse(token.ToString()); }

            foreach (JToken item in Items(obj, "DeploymentProfile"))
                list.DeploymentProfile.Add(GlobalSettings.Parse(item.ToString()));

            foreach (JToken item in Items(obj, "ConfigurationProfile"))
                list.ConfigurationProfile.Add(ConfigurationSettings.Parse(item.ToString()));

            foreach (JToken item in Items(obj, "ScreenSettings"))
            {
                // The item is turned back into text, and each sub-parser picks out its own member.
                // For example, NetworkSettings.Parse reads only the item's "Network" object and
                // ignores the rest.
                string text = item.ToString();
                ScreenLocalSettings screen = new ScreenLocalSettings
                {
                    Network = NetworkSettings.Parse(text),
                    Intercom = ScreenIntercomSettings.Parse(text),
                    SIP = SipSettings.Parse(text),
                    Elevator = ElevatorSettings.Parse(text),
                };
                token = item["ProvisionID"];
                if (token?.Type == JTokenType.String) { screen.ProvisionID = (string)token; }
                token = item["ConfigurationProfileID"];
                // IDs must be JSON integers. A value such as 2.0 or "2" is skipped, and the
                // property keeps whatever ScreenLocalSettings starts with.
                if (token?.Type == JTokenType.Integer) { screen.ConfigurationProfileID = (int)token; }
                token = item["DeploymentProfileID"];
                if (token?.Type == JTokenType.Integer) { screen.DeploymentProfileID = (int)token; }
                list.ScreenSettings.Add(screen);
            }

            foreach (JToken item in Items(obj, "DoorSettings"))
            {
                string text = item.ToString();
                DoorLocalSettings door = new DoorLocalSettings
                {
                    Network = NetworkSettings.Parse(text),
                    Intercom = PanelIntercomSettings.Parse(text),
                    SIP = PanelSipSettings.Parse(text),
                };
                // Doors carry only a deployment profile ID; no ProvisionID or configuration
                // profile ID is read for them.
                token = item["DeploymentProfileID"];
                if (token?.Type == JTokenType.Integer) { door.DeploymentProfileID = (int)token; }
                list.DoorSettings.Add(door);
            }

            return list;
        }

        private static IEnumerable<JToken> Items(JObject obj, string name)
        {
            JToken token = obj[name];
            // Returns the array itself, since a JArray enumerates its JToken children, or
            // otherwise an empty array, so callers can loop without null or type checks.
            return (token?.Type == JTokenType.Array) ? (IEnumerable<JToken>)token : new JToken[0];
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void OnChanged(string prop)
        {
            // Property names are passed as literal strings, so renaming a property means updating
            // its OnChanged argument too.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

}
