/*
 * Holds the four integer location numbers of an intercom (site, building, floor, room) and builds
 * them from JSON. Parse creates an instance with defaults, then overwrites each number found under
 * the top-level "Intercom" object. Every setter raises PropertyChanged through OnChanged so bound
 * views refresh, even when the new value equals the old one.
 */
using System.ComponentModel;
using Newtonsoft.Json.Linq;

namespace CyvoVel.Auto_Provisioning {
    /// <summary>
    /// Represent Intercom Settings for Auto-Provisioning
    /// </summary>
    public class IntercomSettings : INotifyPropertyChanged {
        /// <summary>
        /// Site and Room start at 1, while Building and Floor start at 0; Parse keeps these values
        /// whenever a key is absent.
        /// </summary>
        private int _site = 1;
        public int Site {
            get { return _site; }
            set { 
                this._site = value;
                this.OnChanged("Site");
            }
        }

        private int _building;
        public int Building {
            get { return _building; }
            set {
                this._building = value;
                this.OnChanged("Building");
            }
        }

        private int _floor;
        public int Floor {
            get { return _floor; }
            set {
                this._floor = value;
                this.OnChanged("Floor");
            }
        }

        private int _room = 1;
        public int Room {
            get { return _room; }
            set {
                this._room = value;
                this.OnChanged("Room");
            }
        }

        /// <summary>
        /// Parse from JSON
        /// </summary>
        /// <param name="json">Json content</param>
        /// <returns><see cref="IntercomSettings">IntercomSettings</see></returns>
        public static IntercomSettings Parse(string json) {
            // Starting from defaults means JSON such as {"Intercom":{"Floor":3}} yields Site 1,
            // Building 0, Floor 3, Room 1.
            IntercomSettings Data = new IntercomSettings();
            // Malformed JSON, or a root that is not an object, makes JObject.Parse throw, and
            // nothing here catches it.
            JObject obj = JObject.Parse(json);
            if (obj != null) {
                JToken intercomToken = obj["Intercom"];
                if(intercomToken != null) {
                    JToken token;
                        //Site: int
                    token = intercomToken["Site"];
                    if(token != null) {
                        // Unlike SipSettings.Parse, there is no token type check here, so a value
                        // that cannot convert to int, such as null or non-numeric text, throws
                        // instead of being skipped.
                        Data.Site = (int)token;
                    }
                        //Building: int
                    token = intercomToken["Building"];
                    if(token != null) {
                        Data.Building = (int)token;
                    }
                        //Floor: int
                    token = intercomToken["Floor"];
                    if (token != null) {
                        Data.Floor = (int)token;
                    }
                        //Room: int
                    token = intercomToken["Room"];
                    if (token != null) {
                        Data.Room = (int)token;
                    }
                }
            }

            return Data;
        }
        
        
        public event PropertyChangedEventHandler PropertyChanged;
        internal void OnChanged(string prop) {
            // Events raised during Parse reach no handler, since nothing can subscribe before
            // Parse returns the instance.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
