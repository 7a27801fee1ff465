namespace CyvoVel.Auto_Provisioning
{
    using CyvoVel.Auto_Provisioning.Smart;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows;

    public class ProvisionList : INotifyPropertyChanged
    {
        /// <summary>
        /// This is separate from SoftwareVersion, which always reports the running build.
        /// </summary>
        internal string _loadedSoftwareVersion;

        /// <summary>
        /// Read again from the executing assembly's file on every access. There is no setter, so no
        /// change event is ever raised for it.
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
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
        
        /// <summary>
        /// Every collection starts non-null and empty, so callers and bindings can add to them
        /// without null checks. The Parse methods shown do not fill these lists.
        /// </summary>
        public ProvisionList()
        {
            this.GlobalSettings = new GlobalSettings();
            ScreenSettings = new List<ScreenLocalSettings>();
            DoorSettings = new List<DoorLocalSettings>();
            DeploymentProfile = new List<GlobalSettings>();
            ConfigurationProfile = new List<ConfigurationSettings>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The string must match the property name for bindings to refresh.
        /// </summary>
        internal void OnChanged(string prop)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

}
