using Newtonsoft.Json.Linq;
using static ObviFen.DnakeHeartbeat;
using System;
using System.ComponentModel;

namespace CyvoVel.Auto_Provisioning
{
    /// <summary>
    /// Door panel settings. Each setter raises a change notice, including while Parse fills a new
    /// instance.
    /// </summary>
    public class PanelIntercomSettings : IntercomSettings, INotifyPropertyChanged
    {
        public enum GlobalPanelEnum
        {
            [Description("User Defined")]
            UserDefined,
            [Description("Automatically Include Site")]
            Auto,
            [Description("Ignore Building (Legacy)")]
            IgnoreBuilding
        }

        /// <summary>
        /// Panels start at index 1 when the file gives none.
        /// </summary>
        private int _panelIndex = 1;
        private PanelType _panelMode;
        private bool _ignoreBuilding;
        private GlobalPanelEnum _globalPanelMode;

        public PanelType PanelMode
        {
            get => _panelMode;
            set
            {
                _panelMode = value;

                // A parking panel never keeps IgnoreBuilding set.
                if (value == PanelType.ParkingPanel)
                {
                    IgnoreBuilding = false;
                }

                OnChanged(nameof(PanelMode));
            }
        }

        public bool IgnoreBuilding
        {
            get => _ignoreBuilding;
            set
            {
                _ignoreBuilding = value;
                OnChanged(nameof(IgnoreBuilding));
            }
        }

        public GlobalPanelEnum GlobalPanelMode
        {
            get => _globalPanelMode;
            set
            {
                _globalPanelMode = value;
                OnChanged(nameof(GlobalPanelMode));
            }
        }

        public int PanelIndex
        {
            get => _panelIndex;
            set
            {
                _panelIndex = value;
                OnChanged(nameof(PanelIndex));
            }
        }

        public static PanelIntercomSettings Parse(string json)
        {
            var settings = new PanelIntercomSettings();
            // Throws on malformed text or when the top level is not an object.
            var root = JObject.Parse(json);

            if (root != null)
            {
                var intercom = root["Intercom"];

                if (intercom != null)
                {
                    var ignoreBuilding = intercom["IgnoreBuilding"];
                    // A missing key or a value of another JSON type keeps the default. An integer
                    // outside the int range throws when it is cast.
                    if (ignoreBuilding != null && ignoreBuilding.Type == JTokenType.Boolean)
                    {
                        settings.IgnoreBuilding = (bool)ignoreBuilding;
                    }

                    var panelIndex = intercom["PanelIndex"];
                    if (panelIndex != null && panelIndex.Type == JTokenType.Integer)
                    {
                        settings.PanelIndex = (int)panelIndex;
                    }

                    // This is read after IgnoreBuilding, so a parking panel clears a stored
                    // IgnoreBuilding true, and the fallback for older files then sees false.
                    var panelMode = intercom["PanelMode"];
                    if (panelMode != null && panelMode.Type == JTokenType.Integer)
                    {
                        // Any integer is cast as it stands, with no check that it names a defined
                        // PanelType.
                        settings.PanelMode = (PanelType)(int)panelMode;
                    }

                    // IgnoreBuilding must be read before this point: files without GlobalPanelMode
                    // take IgnoreBuilding mode when that flag was stored true.
                    var globalPanelMode = intercom["GlobalPanelMode"];
                    if (globalPanelMode != null && globalPanelMode.Type == JTokenType.Integer)
                    {
                        settings.GlobalPanelMode = (GlobalPanelEnum)(int)globalPanelMode;
                    }
                    else
                    {
                        // Support for older files
                        if (settings.IgnoreBuilding) settings.GlobalPanelMode = GlobalPanelEnum.IgnoreBuilding;
                    }

                    var site = intercom["Site"];
                    if (site != null && site.Type == JTokenType.Integer)
                    {
                        settings.Site = (int)site;
                    }

                    var building = intercom["Building"];
                    if (building != null && building.Type == JTokenType.Integer)
                    {
                        settings.Building = (int)building;
                    }

                    var floor = intercom["Floor"];
                    if (floor != null && floor.Type == JTokenType.Integer)
                    {
                        settings.Floor = (int)floor;
                    }

                    var room = intercom["Room"];
                    if (room != null && room.Type == JTokenType.Integer)
                    {
                        settings.Room = (int)room;
                    }
                }
            }

            return settings;
        }
    }

    /// <summary>
    /// Indoor screen settings with a sync code and device number; the position fields are read the
    /// same way as for panels.
    /// </summary>
    public class ScreenIntercomSettings : IntercomSettings, INotifyPropertyChanged
    {

        /// <summary>
        /// Gives a six-digit code from 100000 to 999998, since the upper bound is excluded. A
        /// stored SyncCode replaces it when the file is parsed.
        /// </summary>
        private int _syncCode = new Random().Next(100000, 999999);
        private DeviceNumber _deviceNumber;

        public int SyncCode
        {
            get => _syncCode;
            set
            {
                _syncCode = value;
                OnChanged(nameof(SyncCode));
            }
        }

        public DeviceNumber DeviceNumber
        {
            get => _deviceNumber;
            set
            {
                _deviceNumber = value;
                OnChanged(nameof(DeviceNumber));
            }
        }

        public static ScreenIntercomSettings Parse(string json)
        {
            var settings = new ScreenIntercomSettings();
            var root = JObject.Parse(json);

            if (root != null)
            {
                var intercom = root["Intercom"];

                if (intercom != null)
                {
                    var syncCode = intercom["SyncCode"];
                    if (syncCode != null && syncCode.Type == JTokenType.Integer)
                    {
                        settings.SyncCode = (int)syncCode;
                    }

                    var deviceNumber = intercom["DeviceNumber"];
                    if (deviceNumber != null && deviceNumber.Type == JTokenType.Integer)
                    {
                        // Any integer becomes a DeviceNumber, with no range check.
                        settings.DeviceNumber = (DeviceNumber)(int)deviceNumber;
                    }

                    var site = intercom["Site"];
                    if (site != null && site.Type == JTokenType.Integer)
                    {
                        settings.Site = (int)site;
                    }

                    var building = intercom["Building"];
                    if (building != null && building.Type == JTokenType.Integer)
                    {
                        settings.Building = (int)building;
                    }

                    var floor = intercom["Floor"];
                    if (floor != null && floor.Type == JTokenType.Integer)
                    {
                        settings.Floor = (int)floor;
                    }

                    var room = intercom["Room"];
                    if (room != null && room.Type == JTokenType.Integer)
                    {
                        settings.Room = (int)room;
                    }
                }
            }

            return settings;
        }
    }
}
