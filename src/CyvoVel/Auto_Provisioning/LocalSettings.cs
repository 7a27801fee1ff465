/*
 * Holds per-device local provisioning data: a deployment profile ID, a missing marker,
 * duplicate-tracking state and a nested network settings object. DeploymentProfileID and IsMissing
 * notify listeners through OnChanged. The duplicate fields and Network change silently.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyvoVel.Auto_Provisioning {
    /// <summary>
    /// Represent Local Settings for Auto-Provisioning
    /// </summary>
    public class LocalSettings : INotifyPropertyChanged {
        ///
        /// Local variables
        ///
        private bool _isDuplicated = false;
        /// <summary>
        /// This property is internal and raises no notification. Because it is non-public,
        /// Newtonsoft's default contract leaves it and DuplicatedFields out of serialized output.
        /// </summary>
        internal bool IsDuplicated {
            get { return _isDuplicated; }
            set {
                this._isDuplicated = value;
            }
        }

        private List<string> _duplicatedFields = new List<string>();
        /// <summary>
        /// Starts as an empty list. The setter accepts any list, null included, and replaces the
        /// current list rather than merging into it.
        /// </summary>
        internal List<string> DuplicatedFields {
            get { return _duplicatedFields; }
            set {
                this._duplicatedFields = value;
            }
        }

        private int _deploymentProfileId = 0;
        public int DeploymentProfileID {
            get { return _deploymentProfileId; }
            set {
                this._deploymentProfileId = value;
                this.OnChanged("DeploymentProfileID");
            }
        }

        private bool _isMissing = false;
        /// <summary>
        /// Public so that the grids' missing marker can bind it; not written into the project file.
        /// </summary>
        [JsonIgnore]
        public bool IsMissing {
            get => _isMissing;
            set {
                this._isMissing = value;
                this.OnChanged("IsMissing");
            }
        }
        
        ///
        /// Sub settings
        ///
        /// <summary>
        /// <see cref="NetworkSettings">NetworkSettings</see>
        /// </summary>
        public NetworkSettings Network { get; set; }

        public LocalSettings() {
            // Network is created here so that a new instance never starts with it null;
            // reassigning it later raises no change event.
            this.Network = new NetworkSettings();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        internal void OnChanged(string prop) {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
