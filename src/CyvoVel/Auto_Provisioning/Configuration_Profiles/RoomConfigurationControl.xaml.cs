/*
 * Builds the editor for one room (zone) of a configuration profile: its zone ID, zone type,
 * description and default flag, plus one child control per light, thermostat, blind and sensor in
 * that zone. The parameterized constructor fills the combo boxes, copies the room's values into
 * them, loads the device lists and subscribes to the room's property changes. Every edit looks up
 * the profile in GlobalVariables.ProvisionListItems.ConfigurationProfile by ConfigurationID and
 * calls a profile method first. The local Room is updated only when that method returns
 * Successful, and device lists are rebuilt after a device is added.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyvoVel.Auto_Provisioning.Configuration_Profiles
{
    /// <summary>
    /// Interaction logic for RoomConfigurationControl.xaml
    /// </summary>
    public partial class RoomConfigurationControl : UserControl
    {
        #region Variables
        
        /// <summary>
        /// Owning profile control. It supplies ConfigurationProfile, receives DeviceLimitWarning,
        /// reloads everything after a room is removed, and is handed to each device control.
        /// </summary>
        private ConfigurationProfileUserControl _parent;

        /// <summary>
        /// Key used on every action to look up the profile in the global list; no reference to the
        /// profile is kept.
        /// </summary>
        public int ConfigurationID { get; private set; }

        /// <summary>
        /// Starts as a new Room so the parameterless constructor and the null guard in the text
        /// handler have an object; the other constructor replaces it.
        /// </summary>
        private Smart.Room _room = new Smart.Room();
        /// <summary>
        /// The room's ZoneID filters which devices are shown and is the key passed to every room
        /// method on the profile.
        /// </summary>
        public Smart.Room Room
        {
            get { return _room; }
            set { _room = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Only fills the two combo boxes; no buttons are wired, _parent stays null and
        /// ConfigurationID stays 0.
        /// </summary>
        public RoomConfigurationControl()
        {
            InitializeComponent();
            PopulateComboBoxZoneID();
            PopulateComboBoxZoneType();
        }

        public RoomConfigurationControl(int configurationId, Smart.Room room, ConfigurationProfileUserControl configControl)
        {
            InitializeComponent();
            // The add buttons are wired here rather than in XAML, so they only work when this
            // constructor is used.
            btnAddLight.Click += BtnAddLight_Click;
            btnAddBlinds.Click += BtnAddBlinds_Click;
            btnAddThermostat.Click += BtnAddThermostat_Click;
            btnAddSensors.Click += BtnAddSensor_Click;

            // The combo boxes are filled before the room's values are written into them; the zone
            // ID is set by Text, which matches one of the items 1 to 32.
            PopulateComboBoxZoneID();
            PopulateComboBoxZoneType();

            _parent = configControl;
            ConfigurationID = configurationId;
            Room = room;

            //set the zone id
            cbZoneId.Text = Room.ZoneID.ToString();
            cbZoneType.Text = Helper.GetEnumDescription(Room.ZoneType);
            txtRoomDescription.Text = Room.Description;
            chkDefaultZone.IsChecked = Room.DefaultZone;

            // Each Load call rebuilds one panel and re-checks the device limits, so on a profile
            // already at its total limit the warning can appear once per call.
            LoadLights();
            LoadThermostats();
            LoadBlinds();

            // Sensors are only listed and editable when the profile's alarm comms type is ORC_NET;
            // otherwise their expander is hidden and LoadSensors is not called.
            if (_parent.ConfigurationProfile.AlarmCommsType == Smart.ConfigurationSettings.AlarmCommsTypes.ORC_NET)
            {
                expSensors.Visibility = Visibility.Visible;
                LoadSensors();
            }
            else
            {
                expSensors.Visibility = Visibility.Collapsed;
            }

            // Subscribed last, after the controls hold the room's values, so changes made
            // elsewhere to this room are reflected here.
            room.PropertyChanged += Room_PropertyChanged;
        }

        /// <summary>
        /// Only DefaultZone is mirrored back into the UI, which keeps the checkbox in step when the
        /// profile changes which room is the default.
        /// </summary>
        private void Room_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Room.DefaultZone):
                    chkDefaultZone.IsChecked = ((Smart.Room)sender).DefaultZone;
                    break;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears the panel and adds one LightConfigurationControl for each light whose ZoneID
        /// equals this room's. The add button is hidden when the profile reports the per-device
        /// limit is reached, and a total-limit warning is raised on the parent and shown. If the
        /// profile is not found, the panel is left empty.
        /// </summary>
        public void LoadLights()
        {
            spLights.Children.Clear();
            
            var _profile = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
            if (_profile != null)
            {
                foreach (var light in _profile.Lights.FindAll(x => x.ZoneID == Room.ZoneID))
                {
                    spLights.Children.Add(new LightConfigurationControl(ConfigurationID, Room, light, _parent, this));
                }

                // Lights are the only type whose limit check is given the room's zone ID; the
                // other device types are checked with the device type alone.
                var result = _profile.IsDeviceMaxLimit(Smart.DeviceEnum.Light, Room.ZoneID);
                btnAddLight.Visibility = (result.IsDeviceLimit) ? Visibility.Collapsed : Visibility.Visible;
                
                // Overwrites the parent's flag with this check's result, so the latest Load call
                // decides its value.
                _parent.DeviceLimitWarning = result.IsTotalLimit;
                if (result.IsTotalLimit)
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Device Limit Warning",
                        $"This file contains {result.MaxDeviceLimit} or more smart devices in the configuration list. Due to unknown network constraints, adding more devices may result in loss of data when transmitting the configuration across the network.",
                        MessageBoxButton.OK);
                }
            }
        }
        /// <summary>
        /// Same rebuild-and-limit pattern as LoadLights, for thermostats in this zone.
        /// </summary>
        public void LoadThermostats()
        {
            spThermostats.Children.Clear();

            var _profile = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
            if (_profile != null)
            {
                foreach (var thermostat in _profile.Thermostats.FindAll(x => x.ZoneID == Room.ZoneID))
                {
                    spThermostats.Children.Add(new ThermostatConfigurationControl(ConfigurationID, Room, thermostat, _parent, this));
                }

                var result = _profile.IsDeviceMaxLimit(Smart.DeviceEnum.Thermostat);
                btnAddThermostat.Visibility = (result.IsDeviceLimit) ? Visibility.Collapsed : Visibility.Visible;
                
                _parent.DeviceLimitWarning = result.IsTotalLimit;
                if (result.IsTotalLimit)
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Device Limit Warning",
                        $"This file contains {result.MaxDeviceLimit} or more smart devices in the configuration list. Due to unknown network constraints, adding more devices may result in loss of data when transmitting the configuration across the network.",
                        MessageBoxButton.OK);
                }
            }
        }
        /// <summary>
        /// Same rebuild-and-limit pattern as LoadLights, for blinds in this zone.
        /// </summary>
        public void LoadBlinds()
        {
            spBlinds.Children.Clear();

            var _profile = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
            if (_profile != null)
            {
                foreach (var blind in _profile.Blinds.FindAll(x => x.ZoneID == Room.ZoneID))
                {
                    spBlinds.Children.Add(new BlindConfigurationControl(ConfigurationID, Room, blind, _parent, this));
                }

                var result = _profile.IsDeviceMaxLimit(Smart.DeviceEnum.Blind);
                btnAddBlinds.Visibility = (result.IsDeviceLimit) ? Visibility.Collapsed : Visibility.Visible;
                
                _parent.DeviceLimitWarning = result.IsTotalLimit;
                if (result.IsTotalLimit)
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Device Limit Warning",
                        $"This file contains {result.MaxDeviceLimit} or more smart devices in the configuration list. Due to unknown network constraints, adding more devices may result in loss of data when transmitting the configuration across the network.",
                        MessageBoxButton.OK);
                }
            }
        }
        /// <summary>
        /// Same rebuild-and-limit pattern as LoadLights, for sensors in this zone. Called only when
        /// the sensor expander is shown.
        /// </summary>
        public void LoadSensors()
        {
            spSensors.Children.Clear();

            var _profile = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
            if (_profile != null)
            {
                foreach (var sensor in _profile.Sensors.FindAll(x => x.ZoneID == Room.ZoneID))
                {
                    spSensors.Children.Add(new SensorConfigurationControl(ConfigurationID, Room, sensor, _parent, this));
                }

                var result = _profile.IsDeviceMaxLimit(Smart.DeviceEnum.Sensor);
                btnAddSensors.Visibility = (result.IsDeviceLimit) ? Visibility.Collapsed : Visibility.Visible;
                
                _parent.DeviceLimitWarning = result.IsTotalLimit;
                if (result.IsTotalLimit)
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Device Limit Warning",
                        $"This file contains {result.MaxDeviceLimit} or more smart devices in the configuration list. Due to unknown network constraints, adding more devices may result in loss of data when transmitting the configuration across the network.",
                        MessageBoxButton.OK);
                }
            }
        }
        /// <summary>
        /// Items are boxed ints 1 to 32, and the selection defaults to index 0, zone 1. The zone
        /// handler tests SelectedItem for int, so items must stay ints.
        /// </summary>
        private void PopulateComboBoxZoneID()
        {
            cbZoneId.Items.Clear();

            //add room id options 1-32
            for (var i = 1; i <= 32; i++)
            {
                cbZoneId.Items.Add(i);
            }
            cbZoneId.SelectedIndex = 0;
        }
        /// <summary>
        /// Each ZoneDescription value becomes a ComboBoxItem showing its description, with the enum
        /// value in Tag. Items are sorted by that description text, not by numeric value. Index 0
        /// is therefore the alphabetically first description.
        /// </summary>
        private void PopulateComboBoxZoneType()
        {
            cbZoneType.Items.Clear();
            var items = from Smart.Room.ZoneDescription n in Enum.GetValues(typeof(Smart.Room.ZoneDescription)) select new { ID = (int)n, Name = Helper.GetEnumDescription(n) };
            foreach (var item in items.OrderBy(x => x.Name))
            {
                cbZoneType.Items.Add(new ComboBoxItem() { Content = item.Name, Tag = (Smart.Room.ZoneDescription)item.ID });
            }
            cbZoneType.SelectedIndex = 0;
        }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Set on mouse down and cleared on mouse leave. A release only counts as a click if the
        /// press started on the button and the pointer never left it.
        /// </summary>
        private bool _isRemoveButtonPressed = false;
        private void BtnRemoveRoom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isRemoveButtonPressed = true;
        }
        private void BtnRemoveRoom_MouseLeave(object sender, MouseEventArgs e)
        {
            _isRemoveButtonPressed = false;
            // The button is drawn at half opacity while not hovered and full opacity while
            // hovered.
            btnRemoveRoom.Opacity = 0.5;
        }
        private void BtnRemoveRoom_MouseEnter(object sender, MouseEventArgs e)
        {
            btnRemoveRoom.Opacity = 1;
        }
        /// <summary>
        /// Asks for confirmation, then removes the room and its devices from the profile. On
        /// Successful the parent reloads the whole configuration view. The pressed flag is reset
        /// however the handler ends.
        /// </summary>
        private async void BtnRemoveRoom_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isRemoveButtonPressed)
            {
                //get configuration
                var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
                if (_config != null)
                {
                    var result = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Remove Room", $"Would you like to remove this room '{Room.Description}' from the configuration list '{_config.Description}'? Choosing Yes will remove any devices residing within the room.", MessageBoxButton.YesNo);
                    if (result == true)
                    {
                        if(_config.RemoveRoom(Room.ZoneID) == Smart.ConfigurationSettings.RoomResult.Successful)
                            _parent.LoadConfigurationSettings(_parent.ConfigurationProfile);
                    }
                }
            }
            _isRemoveButtonPressed = false;
        }

        /// <summary>
        /// Keeps the room description non-empty and pushes renames into the profile. The null guard
        /// covers calls made before the fields are ready, such as while the XAML loads.
        /// </summary>
        private async void TxtRoomDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(txtRoomDescription is null || Room is null)
                return;
            // An empty or whitespace entry opens a rename prompt that repeats until the user
            // confirms non-blank text; cancelling or confirming blank text shows the message again
            // and re-prompts.
            if (string.IsNullOrEmpty(txtRoomDescription.Text) || string.IsNullOrWhiteSpace(txtRoomDescription.Text))
            {
                await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Room Description", "Room description cannot be empty.");
                var completedTextEntry = false;

                while (!completedTextEntry)
                {
                    await AutoSetupWindow.Current.profileTextEntry.Show("Rename Room", txtRoomDescription.Text);
                    if (AutoSetupWindow.Current.profileTextEntry.DialogResult == true)
                    {
                        if (!string.IsNullOrEmpty(AutoSetupWindow.Current.profileTextEntry.Text) && !string.IsNullOrWhiteSpace(AutoSetupWindow.Current.profileTextEntry.Text))
                        {
                            completedTextEntry = true;
                            // Assigning the text raises TextChanged again, so a nested call
                            // renames with the new text before this call continues to the rename
                            // below.
                            txtRoomDescription.Text = AutoSetupWindow.Current.profileTextEntry.Text;
                            break; //break out of loop
                        }
                    }
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Room Description", "Room description cannot be empty.");
                }
            }

            // At design time there are no global profiles to look up.
            if (!StaticVariables.DesignTime)
            {
                //get configuration
                if (GlobalVariables.ProvisionListItems.ConfigurationProfile != null && GlobalVariables.ProvisionListItems.ConfigurationProfile.Count > 0)
                {
                    var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
                    if (_config != null)
                    {
                        // The profile's rename is the check; Room.Description is changed only if
                        // it reports Successful.
                        if(_config.RenameRoom(Room.ZoneID, txtRoomDescription.Text) == Smart.ConfigurationSettings.RoomResult.Successful)
                            Room.Description = txtRoomDescription.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only while the drop-down is open, so selections set from code with the list closed
        /// are ignored, such as filling the list or setting Text in the constructor. The profile
        /// moves the room from its current ZoneID to the chosen one, and Room.ZoneID follows only
        /// on success.
        /// </summary>
        private void CbZoneId_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbZoneId.SelectedItem != null)
            {
                if (cbZoneId.IsDropDownOpen)
                {
                    if (cbZoneId.SelectedItem is int)
                    {
                        var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
                        if (_config != null)
                        {
                            var result = _config.SetRoomZoneId(Room.ZoneID, (int)cbZoneId.SelectedItem);
                            if (result == Smart.ConfigurationSettings.RoomResult.Successful)
                            {
                                Room.ZoneID = (int)cbZoneId.SelectedItem;
                            }
                            else if (result == Smart.ConfigurationSettings.RoomResult.ZoneAlreadyExists)
                            {
                                // On ZoneAlreadyExists the combo box goes back to the item that
                                // was just deselected. For example, choosing 5 from 3 when 5 is
                                // taken selects 3 again. Other results leave the selection and
                                // Room unchanged.
                                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Zone ID In Use", "The zone ID selected is currently in use by another room. Please ensure that each room has a unique ID and try again.");
                                //revert back to previous zone id
                                cbZoneId.SelectedValue = e.RemovedItems[0];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like the zone ID handler, this only reacts to choices made with the list open. The enum
        /// value is read back from the item's Tag. Only the profile's SetRoomZoneType records the
        /// change; Room.ZoneType is not set here.
        /// </summary>
        private void CbZoneType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbZoneType.SelectedItem != null)
            {
                if (cbZoneType.IsDropDownOpen)
                {
                    if (cbZoneType.SelectedItem is ComboBoxItem)
                    {
                        var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
                        if (_config != null)
                        {
                            var result = _config.SetRoomZoneType(Room.ZoneID, (Smart.Room.ZoneDescription)(int)((ComboBoxItem)cbZoneType.SelectedItem).Tag);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An indeterminate checkbox (IsChecked null) is not sent. Otherwise the profile sets or
        /// clears this zone as the default room. Other rooms' checkboxes update through their
        /// Room_PropertyChanged handlers if the profile changes their DefaultZone.
        /// </summary>
        private void ChkDefaultZone_CheckedChanged(object sender, RoutedEventArgs e)
        {
            //get configuration
            var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
            if (_config != null && chkDefaultZone.IsChecked.HasValue)
            {
                var result = _config.SetDefaultRoom(Room.ZoneID, chkDefaultZone.IsChecked.Value);
            }
        }
        #endregion

        #region Devices
        /// <summary>
        /// Adds a light with an empty name in this room's zone. Only on Successful is the light
        /// list rebuilt, which also re-evaluates whether the add button stays visible.
        /// </summary>
        private void BtnAddLight_Click(object sender, RoutedEventArgs e)
        {
            var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
            if (_config != null)
            {
                var result = _config.AddDevice(Smart.DeviceEnum.Light, string.Empty, zoneId: Room.ZoneID);
                if (result == Smart.ConfigurationSettings.DeviceResult.Successful)
                {
                    LoadLights();
                }
            }
        }
        /// <summary>
        /// Same as the light button, for a blind, rebuilding the blind list on success.
        /// </summary>
        private void BtnAddBlinds_Click(object sender, RoutedEventArgs e)
        {
            var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
            if (_config != null)
            {
                var result = _config.AddDevice(Smart.DeviceEnum.Blind, string.Empty, zoneId: Room.ZoneID);
                if (result == Smart.ConfigurationSettings.DeviceResult.Successful)
                {
                    LoadBlinds();
                }
            }
        }
        /// <summary>
        /// Same as the light button, for a thermostat, rebuilding the thermostat list on success.
        /// </summary>
        private void BtnAddThermostat_Click(object sender, RoutedEventArgs e)
        {
            var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
            if (_config != null)
            {
                var result = _config.AddDevice(Smart.DeviceEnum.Thermostat, string.Empty, zoneId: Room.ZoneID);
                if (result == Smart.ConfigurationSettings.DeviceResult.Successful)
                {
                    LoadThermostats();
                }
            }
        }
        /// <summary>
        /// Same as the light button, for a sensor. It is only reachable when the sensor expander is
        /// shown for ORC_NET profiles.
        /// </summary>
        private void BtnAddSensor_Click(object sender, RoutedEventArgs e)
        {
            var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
            if (_config != null)
            {
                var result = _config.AddDevice(Smart.DeviceEnum.Sensor, string.Empty, zoneId: Room.ZoneID);
                if (result == Smart.ConfigurationSettings.DeviceResult.Successful)
                {
                    LoadSensors();
                }
            }
        }
        #endregion
    }
}
