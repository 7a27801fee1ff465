/*
 * Edits one configuration profile: LoadConfigurationSettings takes a ConfigurationSettings object
 * by reference, builds a RoomConfigurationControl per room, fills the check boxes, comms combo
 * boxes and gateway address, and builds a 32-row grid of legacy alarm inputs.
 * SaveConfigurationSettings copies the controls back into that same object and returns it. The
 * alarm-row handlers, OnControlChanged and the gateway address handler each call it after a
 * change, which keeps the object in step with the screen. Row combo boxes carry their row index in
 * item tags, so one handler per column serves every row through LegacyAlarms. Adding a room, or
 * changing the alarm or lighting comms type, reloads everything from the profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using VelraVia;
using CyvoVel.Auto_Provisioning.Smart;
using static CyvoVel.Auto_Provisioning.Smart.ConfigurationSettings;

namespace CyvoVel.Auto_Provisioning.Configuration_Profiles
{
    /// <summary>
    /// Interaction logic for ConfigurationProfileUserControl.xaml
    /// </summary>
    public partial class ConfigurationProfileUserControl : UserControl
    {
        #region Variables
        /// <summary>
        /// Wraps _config with no copying. LoadConfigurationSettings stores the caller's object
        /// here, so every later save writes straight into that same instance.
        /// </summary>
        public ConfigurationSettings ConfigurationProfile
        {
            get { return _config; }
            set { _config = value; }
        }
        /// <summary>
        /// Holds one entry per legacy alarm input row, with index 0 for input 1.
        /// LoadLegacyAlarmLayout clears and refills it, and the alarm-row handlers index it by the
        /// row number stored in each item's tag.
        /// </summary>
        public List<LegacyAlarmObj> LegacyAlarms { get; set; } = new List<LegacyAlarmObj>();
        /// <summary>
        /// Starts as a fresh default profile, so the constructor's loaders have something to read
        /// before LoadConfigurationSettings supplies the real one.
        /// </summary>
        private ConfigurationSettings _config = new ConfigurationSettings();
        /// <summary>
        /// Set when the left button is pressed on the add-room button and cleared on release or
        /// leave. A room is added only when both press and release happen over the button.
        /// </summary>
        bool _isAddRoomButtonPressed = false;
        bool deviceLimitWarning = false;
        /// <summary>
        /// The setter also shows or collapses lblDeviceLimitWarning, so it touches the UI and must
        /// not be set before InitializeComponent has created that label.
        /// </summary>
        public bool DeviceLimitWarning
        {
            get { return deviceLimitWarning; }
            set
            {
                deviceLimitWarning = value;
                lblDeviceLimitWarning.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion Variables

        #region Constructors
        /// <summary>
        /// Builds the combo box lists and an initial 32-row alarm grid from the default profile in
        /// _config. The room panel stays empty until LoadConfigurationSettings is called with a
        /// real profile.
        /// </summary>
        public ConfigurationProfileUserControl()
        {
            InitializeComponent();
            spConfiguration.Children.Clear();
            LoadControlType();
            LoadCommsType();
            LoadLegacyAlarmLayout();
        }
        #endregion Constructors

        #region Public Functions
        /// <summary>
        /// Copies every editor value into _config and returns that same object. The change handlers
        /// also call it after each edit and discard the result, because the write into _config is
        /// the part they need.
        /// </summary>
        public ConfigurationSettings SaveConfigurationSettings()
        {
            // Each check box must hold true or false here, since .Value throws on a null
            // IsChecked.
            _config.EnableThermostatScaleReading = chkEnableThermostatScaleReading.IsChecked.Value;
            _config.EnableThermostatSymbol = chkEnableThermostatSymbol.IsChecked.Value;
            _config.EnableThermostatLabels = chkEnableThermostatLabels.IsChecked.Value;
            _config.EnableThermostatValueLabels = chkEnableThermostatValueLabels.IsChecked.Value;
            _config.EnableAlarmsAndSensors = chkEnableAlarmsAndSensors.IsChecked.Value;
            // Tag holds the enum value itself, set in LoadControlType, so the cast unboxes it
            // directly. There is no null guard, so a control type item must be selected when this
            // runs.
            _config.ThermostatUIControlType = (ThermostatUIControlTypes)(cbThermostatUIControlType.SelectedItem as ComboBoxItem).Tag;
            // Unlike the control type, the three comms boxes fall back to a fixed default when
            // nothing tagged is selected, for example when a saved value has no matching item in
            // the list.
            if(cbThermostatUICommsType.SelectedItem != null && cbThermostatUICommsType.SelectedItem is ComboBoxItem && ((ComboBoxItem)cbThermostatUICommsType.SelectedItem).Tag != null)
            {
                _config.ThermostatCommsType = (CommsTypes)(cbThermostatUICommsType.SelectedItem as ComboBoxItem).Tag;
            }
            else
            {
                _config.ThermostatCommsType = CommsTypes.ORC_NET;//Default, incase there is a unexpected null value.
            }
            if (cbLightingCommsType.SelectedItem != null && cbLightingCommsType.SelectedItem is ComboBoxItem && ((ComboBoxItem)cbLightingCommsType.SelectedItem).Tag != null)
            {
                _config.LightingCommsType = (CommsTypes)(cbLightingCommsType.SelectedItem as ComboBoxItem).Tag;
            }
            else
            {
                _config.LightingCommsType = CommsTypes.DigiTex;//Default, incase there is a unexpected null value.
            }
            if (cbAlarmType.SelectedItem != null && cbAlarmType.SelectedItem is ComboBoxItem && ((ComboBoxItem)cbAlarmType.SelectedItem).Tag != null)
            {
                _config.AlarmCommsType = (AlarmCommsTypes)(cbAlarmType.SelectedItem as ComboBoxItem).Tag;
            }
            else
            {
                _config.AlarmCommsType = AlarmCommsTypes.Local;//Default, incase there is a unexpected null value.
            }
            // The list is rebuilt from the row wrappers, so after a save the profile holds one
            // entry per built row. For a profile that came in with 5 alarms, rows 1–5 are its own
            // objects and rows 6–32 are the new ones, giving 32 in all.
            List<LegacyAlarm> legacyAlarms = new List<LegacyAlarm>();
            foreach (var item in LegacyAlarms)
            {
                legacyAlarms.Add(item.LegacyAlarmItem);
            }
            _config.LegacyAlarms = legacyAlarms;

            // Normally I would've used the 
            // ConfigurationProfile reference 
            // builtin into this class, but enough
            // time has already been spent up to this point.
            byte[] ip = new byte[4];
            // If reading the address throws, the catch leaves the four zero bytes from the line
            // above. The saved text then becomes four zeros separated by dots, and the save does
            // not fail.
            try
            {
                ip = fcuGatewayIp.IpAddress.GetAddressBytes();
            }
            catch { }
            // Joins the decimal value of each byte with dots, one number per byte. Four bytes give
            // the usual dotted form, and a 16-byte IPv6 address would give 16 numbers.
            _config.FcuGatewayIP = String.Join(".", ip);
            // Returns the property, which reads _config, so the caller gets the object that was
            // just written to and not a copy.
            return ConfigurationProfile;
        }

        /// <summary>
        /// Takes the profile by reference, rebuilds the room list and every setting control from
        /// it, then rebuilds the alarm grid. The same method is the reload path after a room is
        /// added or the alarm or lighting comms type changes.
        /// </summary>
        public void LoadConfigurationSettings(ConfigurationSettings config)
        {
            ConfigurationProfile = config;
            //load all the rooms up
            spConfiguration.Children.Clear();
            foreach (Room item in ConfigurationProfile.Rooms)
            {
                // Each room control gets the profile ID, its room object and this control as
                // owner.
                spConfiguration.Children.Add(new RoomConfigurationControl(ConfigurationProfile.ConfigurationProfileID, item, this));
            }
            // Hides the add-room button when the profile reports that its room limit is reached.
            // The button comes back on the next load after a room slot frees up.
            containerBtnAddRoom.Visibility = _config.IsRoomMaxLimit()?Visibility.Collapsed:Visibility.Visible;
            //load other settings parameters
            chkEnableThermostatScaleReading.IsChecked = ConfigurationProfile.EnableThermostatScaleReading;
            chkEnableThermostatSymbol.IsChecked = ConfigurationProfile.EnableThermostatSymbol;
            chkEnableThermostatLabels.IsChecked = ConfigurationProfile.EnableThermostatLabels;
            chkEnableAlarmsAndSensors.IsChecked = ConfigurationProfile.EnableAlarmsAndSensors;
            chkEnableThermostatValueLabels.IsChecked = ConfigurationProfile.EnableThermostatValueLabels;
            // Selecting by Text works only when the enum description matches the Content of an
            // item built in LoadControlType or LoadCommsType. Those items use the same
            // descriptions.
            cbThermostatUIControlType.Text = ConfigurationProfile.ThermostatUIControlType.GetEnumDescription();
            cbThermostatUICommsType.Text = ConfigurationProfile.ThermostatCommsType.GetEnumDescription();
            cbLightingCommsType.Text = ConfigurationProfile.LightingCommsType.GetEnumDescription();
            cbAlarmType.Text = ConfigurationProfile.AlarmCommsType.GetEnumDescription();
            // The alarm grid is visible only for the Local alarm comms type. Both branches rebuild
            // the rows, so the grid always matches the newly loaded profile.
            if (ConfigurationProfile.AlarmCommsType == AlarmCommsTypes.Local)
            {
                spLegacyAlarms.Visibility = Visibility.Visible;
                LoadLegacyAlarmLayout();
            }
            else
            {
                spLegacyAlarms.Visibility = Visibility.Collapsed;
                // The hidden rows still hold this profile's alarms, since a save writes them back.
                LoadLegacyAlarmLayout();
            }
            // If the stored text does not parse as an address, the gateway control keeps the
            // address it showed before.
            if (System.Net.IPAddress.TryParse(ConfigurationProfile.FcuGatewayIP, out System.Net.IPAddress success))
            {
                byte[] value = success.GetAddressBytes();
                fcuGatewayIp.IpAddress = success;
            }
        }
        #endregion Public Functions

        #region Private Functions
        /// <summary>
        /// Construct the list of legacy alarms 
        /// </summary>
        private void LoadLegacyAlarmLayout()
        {
            // Clears both the visible rows and the LegacyAlarms list first, so a reload never
            // doubles the rows.
            spLegacyAlarmItem.Children.Clear();
            bool newLegacyAlarms = false;
            LegacyAlarms.Clear();
            // A null or empty list in the profile means every row starts as a new LegacyAlarm.
            if (ConfigurationProfile.LegacyAlarms == null || ConfigurationProfile.LegacyAlarms.Count < 1) { newLegacyAlarms = true; }
            // An exception anywhere in the loop stops any further rows from being built, which
            // leaves LegacyAlarms and the panel short. The closing divider after the catch is
            // still added.
            try
            {
                // Always builds 32 inputs, numbered 1 to 32, and profile entries past the 32nd are
                // not shown. With 5 stored alarms, inputs 1–5 reuse those objects and inputs 6–32
                // get new ones that carry only their IO number.
                for (int i = 1; i <= 32; i++)
                {
                    if (newLegacyAlarms || i > ConfigurationProfile.LegacyAlarms.Count)
                    {
                        LegacyAlarms.Add(new LegacyAlarmObj()
                        { LegacyAlarmItem = new LegacyAlarm { IO = i } });
                    }
                    else
                    {
                        // Renumbers the stored alarm to its list position and overwrites whatever
                        // IO it held, so IO always equals the row index plus one.
                        ConfigurationProfile.LegacyAlarms[i-1].IO = i;
                        LegacyAlarms.Add(new LegacyAlarmObj()
                        { LegacyAlarmItem = ConfigurationProfile.LegacyAlarms[i-1] });
                    }

                    // Each row is a horizontal stack: the input label first, then the six combo
                    // boxes in column order, which are added further down.
                    StackPanel sp = new StackPanel()
                    {
                        Orientation = Orientation.Horizontal,
                        Margin = new Thickness(0, 0, 0, 5)
                    };

                    sp.Children.Add(
                       new TextBlock()
                       {
                           Text = $"Input {i}",
                           Width = 80,
                           Margin = new Thickness(15, 5, 15, 5),
                           FontSize = 12,
                           TextAlignment = TextAlignment.Center,
                           VerticalAlignment = VerticalAlignment.Center,
                       });

                    #region Alarm Type

                    // The six combo boxes of a row follow one pattern: add items whose Tag is an
                    // anonymous object holding the zero-based row and the value, then select the
                    // current value. Setting Text or SelectedIndex here raises SelectionChanged,
                    // but the handlers ignore it because no drop-down is open.
                    LegacyAlarms[i - 1].ComboBoxAlarmType =
                        new ComboBox()
                        {
                            Width = 100,
                            Margin = new Thickness(5),
                            Height = 26,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                    LegacyAlarms[i - 1].ComboBoxAlarmType.SelectionChanged += CbAlarmType_SelectionChanged;
                    foreach (var item in Enum.GetValues(typeof(LegacyAlarm.AlarmModeType)).Cast<LegacyAlarm.AlarmModeType>().Select(n => new { ID = (int)n, Name = Helper.GetEnumDescription(n) }))
                    {
                        // Items follow the order that Enum.GetValues returns, with the enum
                        // description as the visible text.
                        LegacyAlarms[i - 1].ComboBoxAlarmType.Items.Add(new ComboBoxItem() { Content = item.Name, Tag = new { row = i - 1, value = (LegacyAlarm.AlarmModeType)item.ID } });
                    }
                    // If the description of the alarm type cannot be read, the row is reset to
                    // Disabled in the model and shown as Disabled.
                    try
                    {
                        LegacyAlarms[i - 1].ComboBoxAlarmType.Text = Helper.GetEnumDescription(LegacyAlarms[i - 1].LegacyAlarmItem.AlarmType);
                    }
                    catch (Exception)
                    {
                        LegacyAlarms[i - 1].LegacyAlarmItem.AlarmType = LegacyAlarm.AlarmModeType.Disabled;
                        LegacyAlarms[i - 1].ComboBoxAlarmType.Text = Helper.GetEnumDescription(LegacyAlarms[i - 1].LegacyAlarmItem.AlarmType);
                    }
                    #endregion

                    #region Contact Type
                    LegacyAlarms[i - 1].ComboBoxContactType =
                        new ComboBox()
                        {
                            Width = 140,
                            Margin = new Thickness(5),
                            Height = 26,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                    LegacyAlarms[i - 1].ComboBoxContactType.SelectionChanged += CbContactType_SelectionChanged;
                    //load the dropdown, then apply the existing setting 
                    foreach (var item in Enum.GetValues(typeof(LegacyAlarm.ContactType)).Cast<LegacyAlarm.ContactType>().Select(n => new { ID = (int)n, Name = Helper.GetEnumDescription(n) }))
                    {
                        LegacyAlarms[i - 1].ComboBoxContactType.Items.Add(new ComboBoxItem() { Content = item.Name, Tag = new { row = i - 1, value = (LegacyAlarm.ContactType)item.ID } });
                    }
                    // Contact type, delay and sensor type are all selected by matching description
                    // text against item Content.
                    LegacyAlarms[i - 1].ComboBoxContactType.Text = Helper.GetEnumDescription(LegacyAlarms[i - 1].LegacyAlarmItem.ContactTerminalType);
                    #endregion

                    #region Activation Delay
                    LegacyAlarms[i - 1].ComboBoxDelay =
                        new ComboBox()
                        {
                            Width = 140,
                            Margin = new Thickness(5),
                            Height = 26,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                    LegacyAlarms[i - 1].ComboBoxDelay.SelectionChanged += CbActivationDelay_SelectionChanged;
                    foreach (var item in Enum.GetValues(typeof(LegacyAlarm.Delay)).Cast<LegacyAlarm.Delay>().Select(n => new { ID = (int)n, Name = Helper.GetEnumDescription(n) }))
                    {
                        LegacyAlarms[i - 1].ComboBoxDelay.Items.Add(new ComboBoxItem() { Content = item.Name, Tag = new { row = i - 1, value = (LegacyAlarm.Delay)item.ID } });
                    }
                    LegacyAlarms[i - 1].ComboBoxDelay.Text = Helper.GetEnumDescription(LegacyAlarms[i - 1].LegacyAlarmItem.ActivationDelay);
                    #endregion

                    #region Sensor Type
                    //sensor dropdown, apply the selection, and then with force the condition go and manually set the description
                    LegacyAlarms[i - 1].ComboBoxSensorType =
                        new ComboBox()
                        {
                            Width = 120,
                            Margin = new Thickness(5),
                            Height = 26,
                            HorizontalContentAlignment = HorizontalAlignment.Center,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                    LegacyAlarms[i - 1].ComboBoxSensorType.SelectionChanged += CbSensorType_SelectionChanged;
                    // Sensor type items come from SensorEnums. Picking one rebuilds this row's
                    // description list in CbSensorType_SelectionChanged.
                    foreach (var item in Enum.GetValues(typeof(SensorEnums.SensorMode)).Cast<SensorEnums.SensorMode>().Select(n => new { ID = (int)n, Name = Helper.GetEnumDescription(n) }))
                    {
                        LegacyAlarms[i - 1].ComboBoxSensorType.Items.Add(new ComboBoxItem() { Content = item.Name, Tag = new { row = i - 1, value = (SensorEnums.SensorMode)item.ID } });
                    }
                    LegacyAlarms[i - 1].ComboBoxSensorType.Text = Helper.GetEnumDescription(LegacyAlarms[i - 1].LegacyAlarmItem.SensorType);
                    #endregion

                    #region Sensor Description
                    LegacyAlarms[i - 1].ComboBoxDescription =
                    new ComboBox()
                    {
                        Width = 120,
                        Margin = new Thickness(5),
                        Height = 26,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    LegacyAlarms[i - 1].ComboBoxDescription.SelectionChanged += CbDescription_SelectionChanged;
                    // Description items are numbered from 0 in list order, and that number is what
                    // the model stores. A stored Description is therefore an index into the list
                    // for the row's sensor type.
                    int idDescription = 0;
                    foreach (var item in SensorEnums.GetDescriptionsBySensorMode(LegacyAlarms[i - 1].LegacyAlarmItem.SensorType))
                    {
                        LegacyAlarms[i - 1].ComboBoxDescription.Items.Add(new ComboBoxItem() { Content = item, Tag = new { row = i - 1, value = idDescription++ } });
                    }
                    // Selects by position, not by text. This lines up only while the stored index
                    // was taken from the same description list.
                    LegacyAlarms[i - 1].ComboBoxDescription.SelectedIndex = LegacyAlarms[i - 1].LegacyAlarmItem.Description;
                    #endregion

                    #region Trigger Relay
                    LegacyAlarms[i - 1].ComboBoxTriggerRelay =
                    new ComboBox()
                    {
                        Width = 180,
                        Margin = new Thickness(5),
                        Height = 26,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    LegacyAlarms[i - 1].ComboBoxTriggerRelay.SelectionChanged += CbTriggerRelay_SelectionChanged;
                    // Adds 33 items: relay 0 is shown as N/A and relays 1 to 32 by number. Item
                    // position equals relay number, so SelectedIndex can be set straight from
                    // TriggerRelay.
                    for (int relay = 0; relay <= 32; relay++)
                    {
                        LegacyAlarms[i - 1].ComboBoxTriggerRelay.Items.Add(new ComboBoxItem() { Content = relay > 0 ? relay.ToString() : "N/A", Tag = new { row = i - 1, value = relay } });
                    }

                    LegacyAlarms[i - 1].ComboBoxTriggerRelay.SelectedIndex = LegacyAlarms[i - 1].LegacyAlarmItem.TriggerRelay;
                    #endregion

                    //put the combo boxes into the stackpanel
                    sp.Children.Add(LegacyAlarms[i - 1].ComboBoxAlarmType);
                    sp.Children.Add(LegacyAlarms[i - 1].ComboBoxContactType);
                    sp.Children.Add(LegacyAlarms[i - 1].ComboBoxDelay);
                    sp.Children.Add(LegacyAlarms[i - 1].ComboBoxSensorType);
                    sp.Children.Add(LegacyAlarms[i - 1].ComboBoxDescription);
                    sp.Children.Add(LegacyAlarms[i - 1].ComboBoxTriggerRelay);
                    // A thin divider goes above each row, and the divider added after the loop
                    // closes off the last row.
                    spLegacyAlarmItem.Children.Add(new Rectangle()
                    {
                        Height = 1,
                        Margin = new Thickness(15, 2, 20, 2),
                        Fill = new SolidColorBrush(Colors.LightGray)
                    });
                    spLegacyAlarmItem.Children.Add(sp);
                    //disable the controls dependent on the selection for "Alarm Type"
                    //Handle all the opening defaults here as well.
                    if (LegacyAlarms[i - 1].LegacyAlarmItem.AlarmType == LegacyAlarm.AlarmModeType.Disabled)
                    {
                        LegacyAlarms[i - 1].ComboBoxContactType.IsEnabled = false;
                        LegacyAlarms[i - 1].LegacyAlarmItem.ActivationDelay = LegacyAlarm.Delay._0;
                        LegacyAlarms[i - 1].ComboBoxDelay.Text = Helper.GetEnumDescription(LegacyAlarms[i - 1].LegacyAlarmItem.ActivationDelay);
                        LegacyAlarms[i - 1].ComboBoxDelay.IsEnabled = false;
                        LegacyAlarms[i - 1].ComboBoxSensorType.IsEnabled = false;
                        LegacyAlarms[i - 1].ComboBoxDescription.IsEnabled = false;
                        LegacyAlarms[i - 1].ComboBoxTriggerRelay.IsEnabled = false;
                    }
                    else if (LegacyAlarms[i - 1].LegacyAlarmItem.AlarmType == LegacyAlarm.AlarmModeType.Silent)
                    {
                        LegacyAlarms[i - 1].LegacyAlarmItem.ActivationDelay = LegacyAlarm.Delay._0;
                        LegacyAlarms[i - 1].ComboBoxDelay.Text = Helper.GetEnumDescription(LegacyAlarms[i - 1].LegacyAlarmItem.ActivationDelay);
                        LegacyAlarms[i - 1].ComboBoxDelay.IsEnabled = false;
                        LegacyAlarms[i - 1].ComboBoxContactType.IsEnabled = true;
                        LegacyAlarms[i - 1].ComboBoxSensorType.IsEnabled = true;
                        LegacyAlarms[i - 1].ComboBoxDescription.IsEnabled = true;
                        LegacyAlarms[i - 1].ComboBoxTriggerRelay.IsEnabled = true;
                        //Doorbell type has no delay
                        if (LegacyAlarms[i - 1].LegacyAlarmItem.ContactTerminalType == LegacyAlarm.ContactType.DoorBell)
                        {
                            LegacyAlarms[i - 1].LegacyAlarmItem.ActivationDelay = LegacyAlarm.Delay._0;
                            LegacyAlarms[i - 1].ComboBoxDelay.Text = Helper.GetEnumDescription(LegacyAlarms[i - 1].LegacyAlarmItem.ActivationDelay);
                            LegacyAlarms[i - 1].ComboBoxDelay.IsEnabled = false;
                        }
                        else
                        {
                            LegacyAlarms[i - 1].ComboBoxDelay.IsEnabled = true;
                        }
                    }
                    else if (LegacyAlarms[i - 1].LegacyAlarmItem.AlarmType == LegacyAlarm.AlarmModeType._24_Hour)
                    {
                        LegacyAlarms[i - 1].ComboBoxDelay.Text = Helper.GetEnumDescription(LegacyAlarms[i - 1].LegacyAlarmItem.ActivationDelay);
                        LegacyAlarms[i - 1].ComboBoxDelay.IsEnabled = true;
                        LegacyAlarms[i - 1].ComboBoxContactType.IsEnabled = true;
                        LegacyAlarms[i - 1].ComboBoxSensorType.IsEnabled = true;
                        LegacyAlarms[i - 1].ComboBoxDescription.IsEnabled = true;
                        LegacyAlarms[i - 1].ComboBoxTriggerRelay.IsEnabled = true;
                        //Doorbell type has no delay
                        if (LegacyAlarms[i - 1].LegacyAlarmItem.ContactTerminalType == LegacyAlarm.ContactType.DoorBell)
                        {
                            LegacyAlarms[i - 1].LegacyAlarmItem.ActivationDelay = LegacyAlarm.Delay._0;
                            LegacyAlarms[i - 1].ComboBoxDelay.Text = Helper.GetEnumDescription(LegacyAlarms[i - 1].LegacyAlarmItem.ActivationDelay);
                            LegacyAlarms[i - 1].ComboBoxDelay.IsEnabled = false;
                        }
                        else
                        {
                            LegacyAlarms[i - 1].ComboBoxDelay.IsEnabled = true;
                        }
                    }
                    else //set to ALARM mode, enable all the controls.
                    {
                        // Any other alarm type enables all five boxes and leaves the stored delay
                        // untouched.
                        LegacyAlarms[i - 1].ComboBoxContactType.IsEnabled = true;
                        LegacyAlarms[i - 1].ComboBoxDelay.IsEnabled = true;
                        LegacyAlarms[i - 1].ComboBoxSensorType.IsEnabled = true;
                        LegacyAlarms[i - 1].ComboBoxDescription.IsEnabled = true;
                        LegacyAlarms[i - 1].ComboBoxTriggerRelay.IsEnabled = true;
                    }

                }
            }
            catch (Exception) { }
            spLegacyAlarmItem.Children.Add(new Rectangle()
            {
                Height = 1,
                Margin = new Thickness(15, 2, 20, 2),
                Fill = new SolidColorBrush(Colors.LightGray)
            });
        }

        /// <summary>
        /// Every row handler first ignores changes made while the drop-down is closed, which
        /// filters out the selections set in code during building. It then reads the row and value
        /// from the item's tag and writes them into that row's model. The save at the end runs
        /// whenever the guard passes, even if the selected item is not a ComboBoxItem.
        /// </summary>
        private void CbTriggerRelay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                if (!((ComboBox)sender).IsDropDownOpen) return;
                ComboBox cb = sender as ComboBox;
                if (cb.SelectedItem is ComboBoxItem)
                {
                    ComboBoxItem c = cb.SelectedItem as ComboBoxItem;
                    // Tag is an anonymous type, so dynamic is needed to read its row and value
                    // members. Value stays dynamic and is converted to the property's type when it
                    // is assigned.
                    var result = new { Row = (int)((dynamic)c.Tag).row, Value = ((dynamic)c.Tag).value };
                    // Relay 0 means no relay, matching the N/A item.
                    LegacyAlarms[result.Row].LegacyAlarmItem.TriggerRelay = result.Value;
                }
            }
            SaveConfigurationSettings();
        }

        private void CbDescription_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                if (!((ComboBox)sender).IsDropDownOpen) return;
                ComboBox cb = sender as ComboBox;
                if (cb.SelectedItem is ComboBoxItem)
                {
                    ComboBoxItem c = cb.SelectedItem as ComboBoxItem;
                    var result = new { Row = (int)((dynamic)c.Tag).row, Value = ((dynamic)c.Tag).value };
                    // Stores the position of the description in the current list, not its text.
                    LegacyAlarms[result.Row].LegacyAlarmItem.Description = result.Value;
                }
            }
            SaveConfigurationSettings();
        }

        private void CbSensorType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                if (!((ComboBox)sender).IsDropDownOpen) return;
                ComboBox cb = sender as ComboBox;
                if (cb.SelectedItem is ComboBoxItem)
                {
                    ComboBoxItem c = cb.SelectedItem as ComboBoxItem;
                    var result = new { Row = (int)((dynamic)c.Tag).row, Value = ((dynamic)c.Tag).value };
                    // A new sensor type changes which descriptions are valid, so the old list and
                    // its index are discarded.
                    LegacyAlarms[result.Row].LegacyAlarmItem.SensorType = result.Value;
                    int idDescription = 0;
                    //empty the descriptions and repopulate
                    LegacyAlarms[result.Row].ComboBoxDescription.Items.Clear();
                    foreach (var item in SensorEnums.GetDescriptionsBySensorMode(LegacyAlarms[result.Row].LegacyAlarmItem.SensorType))
                    {
                        LegacyAlarms[result.Row].ComboBoxDescription.Items.Add(new ComboBoxItem()
                        {
                            Content = item,
                            Tag = new { row = result.Row, value = idDescription++ }
                        });
                    }
                    LegacyAlarms[result.Row].ComboBoxDescription.SelectedIndex = 0;
                    // The description handler skips this code-made selection, so the model
                    // takes the first description here.
                    LegacyAlarms[result.Row].LegacyAlarmItem.Description = 0;
                }
            }
            SaveConfigurationSettings();
        }

        private void CbActivationDelay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                if (!((ComboBox)sender).IsDropDownOpen) return;
                ComboBox cb = sender as ComboBox;
                if (cb.SelectedItem is ComboBoxItem)
                {
                    ComboBoxItem c = cb.SelectedItem as ComboBoxItem;
                    var result = new { Row = (int)((dynamic)c.Tag).row, Value = ((dynamic)c.Tag).value };
                    LegacyAlarms[result.Row].LegacyAlarmItem.ActivationDelay = result.Value;
                }
            }
            SaveConfigurationSettings();
        }

        private void CbContactType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                if (!((ComboBox)sender).IsDropDownOpen) return;
                ComboBox cb = sender as ComboBox;
                if (cb.SelectedItem is ComboBoxItem)
                {
                    ComboBoxItem c = cb.SelectedItem as ComboBoxItem;
                    var result = new { Row = (int)((dynamic)c.Tag).row, Value = ((dynamic)c.Tag).value };
                    // The DoorBell rule is applied here whatever the alarm type is. The contact
                    // box can only be changed when the row is not Disabled.
                    LegacyAlarms[result.Row].LegacyAlarmItem.ContactTerminalType = result.Value;
                    //Doorbell type has no delay
                    if (LegacyAlarms[result.Row].LegacyAlarmItem.ContactTerminalType == LegacyAlarm.ContactType.DoorBell)
                    {
                        LegacyAlarms[result.Row].LegacyAlarmItem.ActivationDelay = LegacyAlarm.Delay._0;
                        LegacyAlarms[result.Row].ComboBoxDelay.Text = Helper.GetEnumDescription(LegacyAlarms[result.Row].LegacyAlarmItem.ActivationDelay);
                        LegacyAlarms[result.Row].ComboBoxDelay.IsEnabled = false;
                    }
                    else
                    {
                        // Any other contact re-enables the delay box, even on a Silent row, where
                        // the delay was already reset to zero.
                        LegacyAlarms[result.Row].ComboBoxDelay.IsEnabled = true;
                    }
                }
            }
            SaveConfigurationSettings();
        }

        private void CbAlarmType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox)
            {
                if (!((ComboBox)sender).IsDropDownOpen) return;
                ComboBox cb = sender as ComboBox;
                if (cb.SelectedItem is ComboBoxItem)
                {
                    ComboBoxItem c = cb.SelectedItem as ComboBoxItem;
                    var result = new { Row = (int)((dynamic)c.Tag).row, Value = ((dynamic)c.Tag).value };
                    // From here the code repeats the alarm-type table in LoadLegacyAlarmLayout.
                    // Change both together so that loaded rows and edited rows agree.
                    LegacyAlarms[result.Row].LegacyAlarmItem.AlarmType = result.Value;
                    //disable the controls dependent on the selection for "Alarm Type"
                    if (LegacyAlarms[result.Row].LegacyAlarmItem.AlarmType == LegacyAlarm.AlarmModeType.Disabled)
                    {
                        //disabled the contact, as well as the delays, and set the delay to zero given that the alarm is disabled
                        LegacyAlarms[result.Row].ComboBoxContactType.IsEnabled = false;
                        // Zeroed in the model and on screen together, so a row that is later
                        // switched back to Alarm starts with zero delay.
                        LegacyAlarms[result.Row].LegacyAlarmItem.ActivationDelay = LegacyAlarm.Delay._0;
                        LegacyAlarms[result.Row].ComboBoxDelay.Text = Helper.GetEnumDescription(LegacyAlarms[result.Row].LegacyAlarmItem.ActivationDelay);
                        LegacyAlarms[result.Row].ComboBoxDelay.IsEnabled = false;
                        LegacyAlarms[result.Row].ComboBoxSensorType.IsEnabled = false;
                        LegacyAlarms[result.Row].ComboBoxDescription.IsEnabled = false;
                        LegacyAlarms[result.Row].ComboBoxTriggerRelay.IsEnabled = false;

                    }
                    else if (LegacyAlarms[result.Row].LegacyAlarmItem.AlarmType == LegacyAlarm.AlarmModeType.Silent)
                    {
                        LegacyAlarms[result.Row].LegacyAlarmItem.ActivationDelay = LegacyAlarm.Delay._0;
                        LegacyAlarms[result.Row].ComboBoxDelay.Text = Helper.GetEnumDescription(LegacyAlarms[result.Row].LegacyAlarmItem.ActivationDelay);
                        LegacyAlarms[result.Row].ComboBoxDelay.IsEnabled = false;
                        LegacyAlarms[result.Row].ComboBoxContactType.IsEnabled = true;
                        LegacyAlarms[result.Row].ComboBoxSensorType.IsEnabled = true;
                        LegacyAlarms[result.Row].ComboBoxDescription.IsEnabled = true;
                        LegacyAlarms[result.Row].ComboBoxTriggerRelay.IsEnabled = true;
                        //Doorbell type has no delay
                        if (LegacyAlarms[result.Row].LegacyAlarmItem.ContactTerminalType == LegacyAlarm.ContactType.DoorBell)
                        {
                            LegacyAlarms[result.Row].LegacyAlarmItem.ActivationDelay = LegacyAlarm.Delay._0;
                            LegacyAlarms[result.Row].ComboBoxDelay.Text = Helper.GetEnumDescription(LegacyAlarms[result.Row].LegacyAlarmItem.ActivationDelay);
                            LegacyAlarms[result.Row].ComboBoxDelay.IsEnabled = false;
                        }
                        else
                        {
                            LegacyAlarms[result.Row].ComboBoxDelay.IsEnabled = true;
                        }
                    }
                    else if (LegacyAlarms[result.Row].LegacyAlarmItem.AlarmType == LegacyAlarm.AlarmModeType._24_Hour)
                    {
                        // Leaves the delay value as it was, so switching here from Disabled or
                        // Silent keeps the zero delay those modes set.
                        LegacyAlarms[result.Row].ComboBoxDelay.Text = Helper.GetEnumDescription(LegacyAlarms[result.Row].LegacyAlarmItem.ActivationDelay);
                        LegacyAlarms[result.Row].ComboBoxDelay.IsEnabled = true;
                        LegacyAlarms[result.Row].ComboBoxContactType.IsEnabled = true;
                        LegacyAlarms[result.Row].ComboBoxSensorType.IsEnabled = true;
                        LegacyAlarms[result.Row].ComboBoxDescription.IsEnabled = true;
                        LegacyAlarms[result.Row].ComboBoxTriggerRelay.IsEnabled = true;
                        //Doorbell type has no delay
                        if (LegacyAlarms[result.Row].LegacyAlarmItem.ContactTerminalType == LegacyAlarm.ContactType.DoorBell)
                        {
                            LegacyAlarms[result.Row].LegacyAlarmItem.ActivationDelay = LegacyAlarm.Delay._0;
                            LegacyAlarms[result.Row].ComboBoxDelay.Text = Helper.GetEnumDescription(LegacyAlarms[result.Row].LegacyAlarmItem.ActivationDelay);
                            LegacyAlarms[result.Row].ComboBoxDelay.IsEnabled = false;
                        }
                        else
                        {
                            LegacyAlarms[result.Row].ComboBoxDelay.IsEnabled = true;
                        }
                    }
                    else //set to ALARM mode, enable all the controls.
                    {
                        LegacyAlarms[result.Row].ComboBoxContactType.IsEnabled = true;
                        LegacyAlarms[result.Row].ComboBoxDelay.IsEnabled = true;
                        LegacyAlarms[result.Row].ComboBoxSensorType.IsEnabled = true;
                        LegacyAlarms[result.Row].ComboBoxDescription.IsEnabled = true;
                        LegacyAlarms[result.Row].ComboBoxTriggerRelay.IsEnabled = true;
                    }
                }
            }
            SaveConfigurationSettings();
        }

        /// <summary>
        /// Fills the control type list with each enum value as its Tag and selects by index. This
        /// assumes the enum's integers run 0, 1, 2 in the order GetValues returns them; otherwise
        /// the wrong item, or none, is selected.
        /// </summary>
        private void LoadControlType()
        {
            cbThermostatUIControlType.Items.Clear();
            var controlType = Enum.GetValues(typeof(ThermostatUIControlTypes)).Cast<ThermostatUIControlTypes>().Select(n => new { ID = (int)n, Name = Helper.GetEnumDescription(n) });
            foreach (var item in controlType)
            {
                cbThermostatUIControlType.Items.Add(new ComboBoxItem() { Content = item.Name, Tag = (ThermostatUIControlTypes)item.ID });
            }
            cbThermostatUIControlType.SelectedIndex = (int)ConfigurationProfile.ThermostatUIControlType;
        }

        /// <summary>
        /// Builds the three comms lists from the enums and tags each item with its enum value.
        /// Values whose integer is 1 or 3 are left out of the thermostat list, and 2 out of the
        /// lighting list. A profile holding one of those finds no item with matching text, and when
        /// nothing is selected SaveConfigurationSettings uses its default.
        /// </summary>
        private void LoadCommsType()
        {
            cbThermostatUICommsType.Items.Clear();
            cbLightingCommsType.Items.Clear();
            cbAlarmType.Items.Clear();
            var controlType = Enum.GetValues(typeof(CommsTypes)).Cast<CommsTypes>().Select(n => new { ID = (int)n, Name = Helper.GetEnumDescription(n) });
            var alarmControlType = Enum.GetValues(typeof(AlarmCommsTypes)).Cast<AlarmCommsTypes>().Select(n => new { ID = (int)n, Name = Helper.GetEnumDescription(n) });
            foreach (var item in controlType)
            {
                if (item.ID != 1 && item.ID != 3)
                    cbThermostatUICommsType.Items.Add(new ComboBoxItem() { Content = item.Name, Tag = (CommsTypes)item.ID });
                if (item.ID != 2)
                    cbLightingCommsType.Items.Add(new ComboBoxItem() { Content = item.Name, Tag = (CommsTypes)item.ID });
            }
            foreach (var item in alarmControlType)
            {
                cbAlarmType.Items.Add(new ComboBoxItem() { Content = item.Name, Tag = (AlarmCommsTypes)item.ID });
            }
            cbThermostatUICommsType.Text = ConfigurationProfile.ThermostatCommsType.GetEnumDescription();
            cbLightingCommsType.Text = ConfigurationProfile.LightingCommsType.GetEnumDescription();
            cbAlarmType.Text = ConfigurationProfile.AlarmCommsType.GetEnumDescription();
        }

        /// <summary>
        /// Picks the next zone ID as one more than the ID of the last room in list order, not the
        /// highest ID. With rooms 1, 2 and 5 it picks 6 and leaves 3 and 4 free.
        /// </summary>
        private void BtnAddRoom_Click(object sender, RoutedEventArgs e)
        {
            int zoneID = 1;
            if (ConfigurationProfile.Rooms.Count > 0)
            {
                zoneID = ConfigurationProfile.Rooms.LastOrDefault().ZoneID + 1;
            }
            // Past 32 the search falls back to the lowest free ID in 1–32. For example, with 32
            // rooms where the last is zone 32 and zone 5 was removed, 33 becomes 5.
            if (zoneID > 32) //In the extremely unlikely event that someone has 32 zones and deletes say zone 5, then the next zone id will be #33, 
                             //so go find a missing zone between 1 and 32 to reused. 
                             //Zone ID are duplicates rather than counters unique to the room themselve in the system, its not serialized. 
            {
                List<int> missingIDs = new List<int>();
                // Starts from every ID from 1 to 32 and removes each one in use, so the first one
                // left is the lowest free ID.
                for (int i = 1; i <= 32; i++) missingIDs.Add(i);
                foreach (var item in ConfigurationProfile.Rooms)
                {
                    if (missingIDs.Contains(item.ZoneID))
                    {
                        _ = missingIDs.Remove(item.ZoneID);
                    }
                }
                if (missingIDs.Count > 0)
                {
                    zoneID = missingIDs[0];
                }
                else
                {
                    return;//do nothing, as all the zones ids are taken
                }
            }
            // The room is named after its zone number. Only a Successful result reloads the panel.
            // The reload rebuilds the rooms and alarm rows from the profile, and alarm edits
            // survive it because each row handler has already saved them.
            if (ConfigurationProfile.AddRoom($"Room {zoneID}", zoneID) == RoomResult.Successful)
                LoadConfigurationSettings(ConfigurationProfile);
        }

        /// <summary>
        /// Works together with the up handler so that a click counts only when both press and
        /// release land on the button.
        /// </summary>
        private void BtnAddRoom_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isAddRoomButtonPressed = true;
        }

        /// <summary>
        /// Leaving cancels a pending press, so releasing elsewhere adds nothing. It also dims the
        /// button to one third opacity.
        /// </summary>
        private void BtnAddRoom_MouseLeave(object sender, MouseEventArgs e)
        {
            _isAddRoomButtonPressed = false;
            btnAddRoom.Opacity = 0.33;
        }

        private void BtnAddRoom_MouseEnter(object sender, MouseEventArgs e)
        {
            btnAddRoom.Opacity = 1;
        }

        /// <summary>
        /// Calls the click handler with null arguments, which it never reads.
        /// </summary>
        private void BtnAddRoom_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isAddRoomButtonPressed)
            {
                BtnAddRoom_Click(null, null);
            }
            _isAddRoomButtonPressed = false;
        }
        #endregion Private Functions

        #region Event Handlers
        /// <summary>
        /// Value labels depend on labels. Unchecking labels also unchecks and locks the value-label
        /// box, and checking labels unlocks that box without re-checking it.
        /// </summary>
        private void chkEnableThermostatLabels_CheckedState(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked.GetValueOrDefault())
            {
                chkEnableThermostatValueLabels.IsEnabled = true;
            }
            else
            {
                chkEnableThermostatValueLabels.IsEnabled = false;
                chkEnableThermostatValueLabels.IsChecked = false;
            }
        }

        /// <summary>
        /// Shared change handler that saves, then reloads the whole panel for the alarm and
        /// lighting comms boxes. Combo boxes count only while their drop-down is open and check
        /// boxes only while under the mouse, so changes made in code during loading do not trigger
        /// a save. Senders of any other type always pass.
        /// </summary>
        private void OnControlChanged(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox)
            {
                if (!((ComboBox)sender).IsDropDownOpen) return;
            }
            if (sender is CheckBox)
            {
                if (!((CheckBox)sender).IsMouseOver) return;
            }
            _ = SaveConfigurationSettings();
            //have to reload the configuration profile in the following instances
            if (sender is ComboBox && ((ComboBox)sender).Name == nameof(cbAlarmType))
            {
                if(cbAlarmType.SelectedItem != null && cbAlarmType.SelectedItem is ComboBoxItem && ((ComboBoxItem)cbAlarmType.SelectedItem).Tag != null)
                {
                    LoadConfigurationSettings(ConfigurationProfile);
                }
            }
            else if (sender is ComboBox && ((ComboBox)sender).Name == nameof(cbLightingCommsType))
            {
                if (cbLightingCommsType.SelectedItem != null && cbLightingCommsType.SelectedItem is ComboBoxItem && ((ComboBoxItem)cbLightingCommsType.SelectedItem).Tag != null)
                {
                    LoadConfigurationSettings(ConfigurationProfile);
                }
            }
        }

        /// <summary>
        /// Saves every address change at once. An address that cannot be read is saved as zeros by
        /// SaveConfigurationSettings.
        /// </summary>
        private void fcuGatewayIp_IpAddressUpdated(object sender, VelraVia.IpAddressControl.IpAddressEventArgs e)
        {
            SaveConfigurationSettings();
        }
        #endregion Event Handlers

        #region private classes
        /// <summary>
        /// Pairs one legacy alarm model with the six combo boxes that edit it, so handlers can
        /// reach both by row index. The model may be the object held in the profile's list, or a
        /// new one that joins the profile on the next save.
        /// </summary>
        public class LegacyAlarmObj
        {
            public ComboBox ComboBoxAlarmType { get; set; }
            public ComboBox ComboBoxContactType { get; set; }
            public ComboBox ComboBoxDelay { get; set; }
            public ComboBox ComboBoxSensorType { get; set; }
            public ComboBox ComboBoxDescription { get; set; }
            public ComboBox ComboBoxTriggerRelay { get; set; }
            public LegacyAlarm LegacyAlarmItem { get; set; }
        }
        #endregion private classes
    }
}
