using System;
using System.ComponentModel;

namespace CyvoVel.Auto_Provisioning.Smart
{
    /// <summary>
    /// One alarm input as edited in the UI. Every setter raises PropertyChanged, even when the new
    /// value equals the old one.
    /// </summary>
    public class LegacyAlarm : INotifyPropertyChanged
    {
        internal const int MAX_ALARMS = 32;

        // INPUT
        private int _io = 1;

        public enum ContactType
        {
            [Description("State Change")]
            StateChange,
            [Description("Normally Open")]
            NormallyOpen,
            [Description("Normally Closed")]
            NormallyClosed,
            [Description("Door Bell")]
            DoorBell
        }

        /// <summary>
        /// Each value equals its delay in seconds, so the number written to JSON is the delay
        /// itself, e.g. _15 is written as 15.
        /// </summary>
        public enum Delay
        {
            [Description("0 Seconds")]
            _0 = 0,

            [Description("5 Seconds")]
            _5 = 5,

            [Description("15 Seconds")]
            _15 = 15,

            [Description("20 Seconds")]
            _20 = 20,

            [Description("25 Seconds")]
            _25 = 25,

            [Description("40 Seconds")]
            _40 = 40,

            [Description("60 Seconds")]
            _60 = 60,
        }

        /// <summary>
        /// Parse reads and ConvertToJson writes these numeric values, so renumbering changes what
        /// stored settings mean.
        /// </summary>
        public enum AlarmModeType
        {
            [Description("Disabled")]
            Disabled = 0,
            [Description("Silent")]
            Silent = 1,
            [Description("24 Hour")]
            _24_Hour = 2,
        }

        public int IO
        {
            get
            {
                return _io;
            }

            set
            {
                _io = value;
                OnChanged("IO");
            }
        }

        // CONTACT TYPE
        private ContactType _contactTerminalType = ContactType.NormallyOpen;

        public ContactType ContactTerminalType
        {
            get
            {
                return _contactTerminalType;
            }

            set
            {
                _contactTerminalType = value;
                OnChanged("ContactTerminalType");
            }
        }

        // ACTIVATION DELAY
        private Delay _activationDelay = Delay._0;

        public Delay ActivationDelay
        {
            get
            {
                return _activationDelay;
            }

            set
            {
                _activationDelay = value;
                OnChanged("ActivationDelay");
            }
        }

        // SENSOR TYPE
        private SensorEnums.SensorMode _sensorType = SensorEnums.SensorMode.Leak;

        public SensorEnums.SensorMode SensorType
        {
            get
            {
                return _sensorType;
            }

            set
            {
                _sensorType = value;
                OnChanged("SensorType");
            }
        }

        // ALARM TYPE
        private AlarmModeType _alarmType = AlarmModeType.Disabled;

        public AlarmModeType AlarmType
        {
            get
            {
                return _alarmType;
            }

            set
            {
                _alarmType = value;
                OnChanged("AlarmType");
            }
        }

        private int _triggerRelay = 0;

        /// <summary>
        /// The relay to which the trigger is tied. 0 means disabled.
        /// </summary>
        public int TriggerRelay
        {
            get
            {
                return _triggerRelay;
            }

            set
            {
                _triggerRelay = value;
                OnChanged("TriggerRelay");
            }
        }

        /// <summary>
        /// Stored and written as a number, not as text.
        /// </summary>
        private int _description = 0;

        public int Description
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
        /// Keys are matched case-sensitively. A missing key, or a value that is not a JSON integer
        /// (null, a string, 1.0), keeps the default from the field initializer. Malformed JSON or a
        /// top-level value that is not an object throws from JObject.Parse. An integer is cast to
        /// the enum without checking that it is defined, and an integer outside int range makes the
        /// cast throw.
        /// </summary>
        public static LegacyAlarm Parse(string json)
        {
            LegacyAlarm r = new LegacyAlarm();
            Newtonsoft.Json.Linq.JObject jo = Newtonsoft.Json.Linq.JObject.Parse(json);
            if (jo != null)
            {
                Newtonsoft.Json.Linq.JToken jtoken = null;
                if (jo.TryGetValue("IO", out jtoken))
                {
                    if (jtoken != null && jtoken.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        r.IO = (int)jtoken;
                    }
                }
                if (jo.TryGetValue("ContactTerminalType", out jtoken))
                {
                    if (jtoken != null && jtoken.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        r.ContactTerminalType = (ContactType)(int)jtoken;
                    }
                }
                if (jo.TryGetValue("AlarmType", out jtoken))
                {
                    if (jtoken != null && jtoken.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        r.AlarmType = (AlarmModeType)(int)jtoken;
                    }
                }
                if (jo.TryGetValue("SensorType", out jtoken))
                {
                    if (jtoken != null && jtoken.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        r.SensorType = (SensorEnums.SensorMode)(int)jtoken;
                    }
                }
                if (jo.TryGetValue("ActivationDelay", out jtoken))
                {
                    if (jtoken != null && jtoken.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        r.ActivationDelay = (Delay)(int)jtoken;
                    }
                }
                if (jo.TryGetValue("TriggerRelay", out jtoken))
                {
                    if (jtoken != null && jtoken.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        r.TriggerRelay = (int)jtoken;
                    }
                }
                if (jo.TryGetValue("Description", out jtoken))
                {
                    if (jtoken != null && jtoken.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                    {
                        r.Description = (int)jtoken;
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// ActivationDelay is not cast here, but default serializer settings still write an enum as
        /// its number. Trigger is derived on write and Parse never reads it back. TriggerRelay 2
        /// gives Trigger true, and 0 or any negative value gives false.
        /// </summary>
        public static string ConvertToJson(LegacyAlarm sensor)
        {
            var alarmFields = new
            {
                sensor.IO,
                AlarmType = (int)sensor.AlarmType,
                sensor.ActivationDelay,
                SensorType = (int)sensor.SensorType,
                ContactTerminalType = (int)sensor.ContactTerminalType,
                sensor.Description,
                Trigger = (sensor.TriggerRelay > 0),
                TriggerRelay = sensor.TriggerRelay
            };

            return Newtonsoft.Json.JsonConvert.SerializeObject(alarmFields);
        }

        /// <summary>
        /// Each JSON property becomes a child element under a root named from the index, e.g. index
        /// 3 gives &lt;alarm_3&gt;.
        /// </summary>
        public static System.Xml.Linq.XElement ConvertToXml(LegacyAlarm sensor, int index)
        {
            var json = ConvertToJson(sensor);
            var doc = Newtonsoft.Json.JsonConvert.DeserializeXNode(json, "alarm_" + index.ToString());
            return doc.Root;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        internal void OnChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
