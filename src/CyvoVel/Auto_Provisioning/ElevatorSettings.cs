/*
 * Holds elevator provisioning settings as a bindable object and builds one from JSON. Each
 * property setter stores its value and raises PropertyChanged through OnChanged so bound views
 * refresh. Parse reads the "Elevator" object and copies only fields whose JSON token type matches,
 * so missing or mistyped fields keep their defaults.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CyvoVel.Auto_Provisioning
{
    public class ElevatorSettings : INotifyPropertyChanged
    {
        private bool _elevator_Enabled;
        public bool Elevator_Enabled
        {
            get { return _elevator_Enabled; }
            set
            {
                _elevator_Enabled = value;
                OnChanged("Elevator_Enabled");
            }
        }

        /// <summary>
        /// Starts with one placeholder address, so the list is non-empty until Parse or a caller
        /// replaces it.
        /// </summary>
        private List<string> _Elevator_IPs = new List<string> { "0.0.0.0"};
        public List<string> Elevator_IPs
        {
            get { return _Elevator_IPs; }
            set
            {
                // A null assignment is ignored: the previous list stays and no change notification
                // is raised.
                if (value == null) return;

                _Elevator_IPs = value;
                OnChanged("Elevator_IPs");
            }
        }

        private List<int> _floors = new List<int> { 0 };
        public List<int> Elevator_Floors
        {
            get { return _floors; }
            set
            {
                if (value == null) return;

                _floors = value;
                OnChanged("Elevator_Floors");
            }
        }

        private string _elevatorPassword = "";
        public string Elevator_Password
        {
            get { return _elevatorPassword; }
            set
            {
                _elevatorPassword = value;
                OnChanged("Elevator_Password");
            }
        }

        /// <summary>
        /// JObject.Parse throws on malformed JSON or a non-object root; without an "Elevator" key
        /// the defaults are returned unchanged.
        /// </summary>
        public static ElevatorSettings Parse(string json)
        {
            ElevatorSettings e = new ElevatorSettings();
            JObject j = JObject.Parse(json);
            if (j != null)
            {
                var elevator = j["Elevator"];
                if (elevator != null)
                {
                    var enabled = elevator["Elevator_Enabled"];
                    if (enabled != null && enabled.Type == JTokenType.Boolean)
                    {
                        e.Elevator_Enabled = (bool)enabled;
                    }

                    // The single-integer form is read first, so an "Elevator_Floors" array present
                    // as well overrides it.
                    var floor = elevator["Elevator_Floor"];
                    if (floor != null && floor.Type == JTokenType.Integer)
                    {
                        e.Elevator_Floors = new List<int> { (int)floor };
                    }

                    var floors = elevator["Elevator_Floors"];
                    if (floors != null && floors.Type == JTokenType.Array)
                    {
                        // Integers are added to the list after it is assigned, so only one
                        // notification fires, for the still-empty list. For example, [5, "x", 7]
                        // yields floors 5 and 7, and an array with no integers leaves the list
                        // empty.
                        e.Elevator_Floors = new List<int>();
                        foreach (var item in floors)
                        {
                            if (item != null && item.Type == JTokenType.Integer)
                            {
                                e.Elevator_Floors.Add((int)item);
                            }
                        }
                    }

                    var password = elevator["Elevator_Password"];
                    // A non-string password, such as a number, is skipped and the empty default
                    // stays.
                    if (password != null && password.Type == JTokenType.String)
                    {
                        e.Elevator_Password = (string)password;
                    }

                    var ips = elevator["Elevator_IPs"];
                    if (ips != null && ips.Type == JTokenType.Array)
                    {
                        // Works like the floors list: only string items are kept, and an array
                        // without any strings clears the default placeholder address.
                        e.Elevator_IPs = new List<string>();
                        foreach (var i in ips)
                        {
                            if (i != null && i.Type == JTokenType.String)
                            {
                                e.Elevator_IPs.Add((string)i);
                            }
                        }
                    }
                }
            }
            return e;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called by every property setter; when no handler is subscribed, nothing happens.
        /// </summary>
        internal void OnChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
