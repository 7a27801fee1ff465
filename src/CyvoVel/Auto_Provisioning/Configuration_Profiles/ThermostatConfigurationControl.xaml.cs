/*
 * A WPF user control that edits one thermostat in a room of a configuration profile. The full
 * constructor copies the thermostat's stored values into combo boxes, a check box and text boxes.
 * It also ties the voltage panel's visibility to a check box owned by the parent profile control.
 * Most edits look up the profile in GlobalVariables.ProvisionListItems.ConfigurationProfile by
 * ConfigurationID and send the change through that profile's methods, while the FCU ID and voltage
 * boxes write straight onto the Thermostat object. Selection handlers act only while a drop-down
 * is open, so selections made from code are not sent back to the profile. Removal needs a press
 * and a release on the remove button plus a confirmation, and then reloads the parent room
 * control's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyvoVel.Auto_Provisioning.Configuration_Profiles {
    /// <summary>
    /// Interaction logic for ThermostatConfigurationControl.xaml
    /// </summary>
    public partial class ThermostatConfigurationControl : UserControl {
        /// <summary>
        /// Backing field for DeviceID; the handlers below read and update Thermostat.DeviceID
        /// instead.
        /// </summary>
        private int _deviceID;
        /// <summary>
        /// Set by a left press on the remove button and cleared on leave or release, so removal
        /// runs only when both press and release happen over the button.
        /// </summary>
        private bool _isRemoveButtonPressed = false;

        /// <summary>
        /// Owns the shared voltage-control check box; only the full constructor sets it, so the
        /// parameterless constructor leaves it null.
        /// </summary>
        private ConfigurationProfileUserControl _masterParent;
        /// <summary>
        /// The room control whose LoadThermostats is called after a successful removal.
        /// </summary>
        private RoomConfigurationControl _parent;

        private string _header = string.Empty;
        private Smart.Thermostat _thermostat = new Smart.Thermostat();
        private Smart.Room _room = new Smart.Room();

        /// <summary>
        /// Selects which profile every handler looks up in
        /// GlobalVariables.ProvisionListItems.ConfigurationProfile; only the full constructor sets
        /// it.
        /// </summary>
        public int ConfigurationID { get; private set; }
        public Smart.Thermostat Thermostat {
            get { return _thermostat; }
            set { _thermostat = value; }
        }

        public Smart.Room Room {
            get { return _room; }
            set { _room = value; }
        }


        /// <summary>
        /// Setting Header also writes txtDescription, so the text box always shows the current
        /// header.
        /// </summary>
        public string Header {
            get { return _header; }
            set { _header = value; txtDescription.Text = value; }
        }

        public int DeviceID {
            get { return _deviceID; }
            set { _deviceID = value; }
        }


        /// <summary>
        /// Fills only the device ID and mode lists; no profile, parents or thermostat values are
        /// bound.
        /// </summary>
        public ThermostatConfigurationControl() {
            InitializeComponent();
            PopulateComboBoxDeviceID();
            PopulateComboBoxThermostatType();
        }

        /// <summary>
        /// Thermostat must be assigned before the voltage check box is read, and chkHalfScale must
        /// be set before PopulateComboBoxTemps, which reads it.
        /// </summary>
        public ThermostatConfigurationControl(int configurationId, Smart.Room room, Smart.Thermostat thermostat, ConfigurationProfileUserControl configControl, RoomConfigurationControl roomControl) {
            InitializeComponent();

            _masterParent = configControl;
            _parent = roomControl;

            ConfigurationID = configurationId;

            Room = room;
            Thermostat = thermostat;

            _masterParent.chkEnableVoltageControl.IsChecked = Thermostat.EnableVoltageControl;
            // Runs the handler once by hand so the voltage panel matches the stored setting before
            // any click; the handler ignores its sender and args, so nulls are fine.
            ChkEnableVoltageControl_Click(null, null);
            _masterParent.chkEnableVoltageControl.Click += ChkEnableVoltageControl_Click;
            // A control taken off the screen, as a reload of the list does, stops following the
            // shared check box, and follows it again if it comes back.
            Unloaded += (s, e) => _masterParent.chkEnableVoltageControl.Click -= ChkEnableVoltageControl_Click;
            // Removing before adding keeps exactly one subscription, since the constructor has
            // already subscribed by the time the first Loaded fires.
            Loaded += (s, e) => { _masterParent.chkEnableVoltageControl.Click -= ChkEnableVoltageControl_Click; _masterParent.chkEnableVoltageControl.Click += ChkEnableVoltageControl_Click; };
            // Must precede PopulateComboBoxTemps, which decides from this box which .5 offsets
            // start enabled.
            chkHalfScale.IsChecked = Thermostat.UseHalfScale;


            // The lists are filled before the Text assignments below so those texts have items to
            // match.
            PopulateComboBoxDeviceID();
            PopulateComboBoxThermostatType();
            PopulateComboBoxTemps();

            cbDeviceId.Text = Thermostat.DeviceID.ToString();
            // Matched by enum description, the same string PopulateComboBoxThermostatType uses as
            // item Content.
            cbThermoMode.Text = Helper.GetEnumDescription(Thermostat.ThermostatType);
            Header = Thermostat.Description;
            cbMinTemp.Text = Thermostat.MinTemperature.ToString();
            cbMaxTemp.Text = Thermostat.MaxTemperature.ToString();
            // One decimal to match the offset items' Content, e.g. 2 becomes "2.0" and -1.5 stays
            // "-1.5".
            cbOffsetTemp.Text = Thermostat.Offset.ToString("0.0");



            // Unset nullable values show as an empty box.
            tbFcuId.Text = Thermostat.FcuId.HasValue ? Thermostat.FcuId.Value.ToString() : null;

            // Voltages are 0 to 100 values per fan, CHW and LTHW level; any that are unset stay
            // empty.
            tbfan_l.Text = Thermostat.FanVLow.HasValue ? Thermostat.FanVLow.Value.ToString() : null;
            tbfan_m.Text = Thermostat.FanVMid.HasValue ? Thermostat.FanVMid.Value.ToString() : null;
            tbfan_h.Text = Thermostat.FanVHigh.HasValue ? Thermostat.FanVHigh.Value.ToString() : null;

            tbchw_l.Text = Thermostat.ChwVLow.HasValue ? Thermostat.ChwVLow.Value.ToString() : null;
            tbchw_m.Text = Thermostat.ChwVMid.HasValue ? Thermostat.ChwVMid.Value.ToString() : null;
            tbchw_h.Text = Thermostat.ChwVHigh.HasValue ? Thermostat.ChwVHigh.Value.ToString() : null;

            tblthw_l.Text = Thermostat.LthwVLow.HasValue ? Thermostat.LthwVLow.Value.ToString() : null;
            tblthw_m.Text = Thermostat.LthwVMid.HasValue ? Thermostat.LthwVMid.Value.ToString() : null;
            tblthw_h.Text = Thermostat.LthwVHigh.HasValue ? Thermostat.LthwVHigh.Value.ToString() : null;

        }

        /// <summary>
        /// Reads the shared check box on the parent profile control rather than the sender, so the
        /// same code serves the manual call and real clicks. A null IsChecked counts as false for
        /// both the panel and the stored flag.
        /// </summary>
        private void ChkEnableVoltageControl_Click(object sender, RoutedEventArgs e) {

            spVoltageControl.Visibility = _masterParent.chkEnableVoltageControl.IsChecked.GetValueOrDefault() ? Visibility.Visible : Visibility.Collapsed;
            Thermostat.EnableVoltageControl = _masterParent.chkEnableVoltageControl.IsChecked.GetValueOrDefault();

        }

        /// <summary>
        /// IDs 1 to 32 are added as int items; CbDeviceId_SelectionChanged relies on the items
        /// being int.
        /// </summary>
        private void PopulateComboBoxDeviceID() {
            cbDeviceId.Items.Clear();
            for (int i = 1; i <= 32; i++) {
                cbDeviceId.Items.Add(i);
            }
            cbDeviceId.SelectedIndex = 0;
        }

        private void PopulateComboBoxThermostatType() {
            cbThermoMode.Items.Clear();

            // Pairs every ThermostatMode value with its description.
            IEnumerable<(int ID, string Name)> temp = Enum.GetValues(typeof(Smart.Thermostat.ThermostatMode)).Cast<Smart.Thermostat.ThermostatMode>().Select(n => (ID: (int)n, Name: Helper.GetEnumDescription(n)));

            // Sorted by description, so list order follows display text rather than enum value;
            // the Tag keeps the enum value for CbThermostatType_SelectionChanged.
            foreach ((int ID, string Name) in temp.OrderBy(x => x.Name)) {
                cbThermoMode.Items.Add(new ComboBoxItem() { Content = Name, Tag = (Smart.Thermostat.ThermostatMode)ID });
            }

            cbThermoMode.SelectedIndex = 0;
        }

        private void PopulateComboBoxTemps() {

            cbMinTemp.Items.Clear();
            cbMaxTemp.Items.Clear();
            cbOffsetTemp.Items.Clear();

            // Minimum 16 to 20 and maximum 22 to 32, so any chosen pair keeps the minimum below
            // the maximum.
            for (int i = 16; i <= 20; i++) {
                cbMinTemp.Items.Add(i);
            }
            for (int i = 22; i <= 32; i++) {
                cbMaxTemp.Items.Add(i);
            }
            // Runs from -9.0 to 9.0 in 0.5 steps, giving 37 items; multiples of 0.5 are exact in
            // float, so the loop reaches 9.0 exactly.
            for (float i = -9.0f; i <= 9.0f; i += 0.5f) {

                bool enable = true;

                //Disables the decimal numbers if "Use 0.5c Scale" is unchecked.
                if ((i - Math.Truncate(i)).ToString("0.0").Contains(".5")) {
                    // The fraction test covers negatives too: -1.5 minus its truncation -1 is
                    // -0.5, which formats as "-0.5", while 2.0 gives "0.0". Only an explicit false
                    // disables the item, and a null IsChecked leaves it enabled.
                    if (chkHalfScale.IsChecked == false)
                        enable = false;
                }

                // Tag holds the float that the offset and half-scale handlers read back.
                cbOffsetTemp.Items.Add(new ComboBoxItem() { Content = i.ToString("0.0"), IsEnabled = enable, Tag = i });
            }

            cbMinTemp.SelectedIndex = 0;
            cbMaxTemp.SelectedIndex = 0;
            // Selects by text; "0.0" matches the zero item.
            cbOffsetTemp.Text = "0.0";
        }

        private void BtnRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Only marks the press; removal waits for the release on the same button.
            _isRemoveButtonPressed = true;

        }

        private void BtnRemove_MouseLeave(object sender, MouseEventArgs e) {

            // Leaving the button cancels a pending press, so releasing elsewhere removes nothing.
            _isRemoveButtonPressed = false;
            btnRemove.Opacity = 0.5f;
        }

        private void BtnRemove_MouseEnter(object sender, MouseEventArgs e) {
            btnRemove.Opacity = 1f;
        }

        /// <summary>
        /// async void so it can await the confirmation dialog. The device is removed by zone ID and
        /// device ID, and the parent list is reloaded only on Successful.
        /// </summary>
        private async void BtnRemove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (_isRemoveButtonPressed) {
                // If no profile matches ConfigurationID, nothing is removed and no message is
                // shown.
                Smart.ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);

                if (_config != null) {
                    bool? message = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Remove Thermostat", $"Would you like to remove this thermostat '{Thermostat.Description}' from the zone '{Room.Description}'?", MessageBoxButton.YesNo);

                    if (message == true) {
                        if (_config.RemoveDevice(Smart.DeviceEnum.Thermostat, Thermostat.ZoneID, Thermostat.DeviceID) == Smart.ConfigurationSettings.DeviceResult.Successful) {
                            _parent.LoadThermostats();
                        }
                    }
                }

            }
            // Cleared on every release, whether or not a removal took place.
            _isRemoveButtonPressed = false;
        }


        private void CbDeviceId_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The open drop-down check confines the handler to user picks, so selections set from
            // code, including the revert below, are not sent to the profile.
            if (cbDeviceId.SelectedItem != null && cbDeviceId.IsDropDownOpen) {
                if (cbDeviceId.SelectedItem is int) {
                    Smart.ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);

                    if (_config != null) {
                        // Passes the old and new IDs; Thermostat.DeviceID takes the new value only
                        // when the result is Successful.
                        var result = _config.SetDeviceId(Smart.DeviceEnum.Thermostat, Thermostat.DeviceID, (int)cbDeviceId.SelectedItem, null);

                        if (result == Smart.ConfigurationSettings.DeviceResult.Successful) {
                            Thermostat.DeviceID = (int)cbDeviceId.SelectedItem;
                        } else if (result == Smart.ConfigurationSettings.DeviceResult.DeviceIDAlreadyExists) {
                            AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Device ID In Use", "The device ID selected is currently in use by another thermostat. Please ensure that each thermostat has a unique ID and try again.", null);
                            // Restores the previous ID taken from RemovedItems; only
                            // DeviceIDAlreadyExists reverts the box.
                            cbDeviceId.SelectedValue = e.RemovedItems[0];
                        }
                    }
                }
            }
        }

        private void CbThermostatType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cbThermoMode.SelectedItem != null && cbThermoMode.IsDropDownOpen) {
                if (cbThermoMode.SelectedItem is ComboBoxItem) {

                    Smart.ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);

                    if (_config != null) {
                        // The mode sent is the enum value from the item's Tag, not its display
                        // text.
                        var result = _config.SetDeviceParameters(Smart.DeviceEnum.Thermostat, Thermostat.ZoneID, Thermostat.DeviceID, (Smart.Thermostat.ThermostatMode)(cbThermoMode.SelectedItem as ComboBoxItem).Tag);

                    }
                }
            }
        }

        /// <summary>
        /// async void because it awaits dialogs. Blank text shows a warning, then reopens the
        /// rename dialog until a non-blank name is confirmed, and only afterwards sends the rename.
        /// </summary>
        private async void TxtDescription_TextChanged(object sender, TextChangedEventArgs e) {
            if (txtDescription == null || Thermostat == null) return;
            // IsNullOrWhiteSpace already covers null and empty text.
            if (string.IsNullOrEmpty(txtDescription.Text) || string.IsNullOrWhiteSpace(txtDescription.Text)) {

                await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Thermostat Description", "A description for a thermostat cannot be empty.");

                bool completedTextEntry = false;
                // Exits only on a confirmed non-blank entry; a cancel or blank entry shows the
                // message and reopens the dialog.
                while (!completedTextEntry) {
                    await AutoSetupWindow.Current.profileTextEntry.Show("Rename Thermostat", txtDescription.Text);

                    if (AutoSetupWindow.Current.profileTextEntry.DialogResult == true) {
                        if (!string.IsNullOrEmpty(AutoSetupWindow.Current.profileTextEntry.Text) && !string.IsNullOrWhiteSpace(AutoSetupWindow.Current.profileTextEntry.Text)) {
                            completedTextEntry = true;
                            txtDescription.Text = AutoSetupWindow.Current.profileTextEntry.Text;
                            break;
                        }
                    }

                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Thermostat Description", "A description for a thermostat cannot be empty.");
                }
            }

            // At design time there is no profile list, so the rename is skipped.
            if (StaticVariables.DesignTime) return;

            Smart.ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);

            if (_config != null) {
                // The local description changes only if the profile accepts the rename.
                if (_config.RenameDevice(Smart.DeviceEnum.Thermostat, Thermostat.ZoneID, Thermostat.DeviceID, txtDescription.Text) == Smart.ConfigurationSettings.DeviceResult.Successful)
                    Thermostat.Description = txtDescription.Text;

            }
        }

        private void CbMinTemp_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cbMinTemp.SelectedItem != null && cbMinTemp.IsDropDownOpen) {
                if (cbMinTemp.SelectedItem is int) {

                    Smart.ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);

                    if (_config != null) {
                        // Sent under the key "minTemp" as an int; the result is not used.
                        var result = _config.SetDeviceParameters(Smart.DeviceEnum.Thermostat, Thermostat.ZoneID, Thermostat.DeviceID, new Dictionary<string, object>() { { "minTemp", (int)cbMinTemp.SelectedItem } });
                    }
                }
            }
        }

        private void CbMaxTemp_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cbMaxTemp.SelectedItem != null && cbMaxTemp.IsDropDownOpen) {
                if (cbMaxTemp.SelectedItem is int) {
                    Smart.ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);

                    if (_config != null) {
                        // Sent under the key "maxTemp"; the separate item ranges keep it above any
                        // minimum.
                        var result = _config.SetDeviceParameters(Smart.DeviceEnum.Thermostat, Thermostat.ZoneID, Thermostat.DeviceID, new Dictionary<string, object>() { { "maxTemp", (int)cbMaxTemp.SelectedItem } });
                    }
                }
            }
        }

        private void CbOffsetTemp_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cbOffsetTemp.SelectedItem != null && cbOffsetTemp.IsDropDownOpen) {
                // The Tag float is turned into a string and parsed back into temp, then sent under
                // the key "offset".
                if (cbOffsetTemp.SelectedItem is ComboBoxItem && float.TryParse((cbOffsetTemp.SelectedItem as ComboBoxItem).Tag.ToString(), out float temp)) {
                    Smart.ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);

                    if (_config != null) {
                        var result = _config.SetDeviceParameters(Smart.DeviceEnum.Thermostat, Thermostat.ZoneID, Thermostat.DeviceID, new Dictionary<string, object>() { { "offset", temp } });
                    }
                }
            }
        }

        /// <summary>
        /// Sends the half-scale flag, then enables or disables the .5 offset items to match it. If
        /// the flag is now off while a .5 value is selected, the selection moves toward zero, e.g.
        /// 2.5 to 2.0 and -1.5 to -1.0, and that value is sent.
        /// </summary>
        private void ChkHalfScale_Click(object sender, RoutedEventArgs e) {
            if (chkHalfScale != null) {
                Smart.ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);

                if (_config != null) {
                    // The value stored under "halfScale" is the nullable bool from IsChecked.
                    var result = _config.SetDeviceParameters(Smart.DeviceEnum.Thermostat, Thermostat.ZoneID, Thermostat.DeviceID, new Dictionary<string, object>() { { "halfScale", chkHalfScale.IsChecked } });


                    foreach (var item in cbOffsetTemp.Items) {
                        if (item is ComboBoxItem) {
                            // The unboxing cast works because PopulateComboBoxTemps stores each
                            // Tag as a float.
                            float itemOffset = (float)(item as ComboBoxItem).Tag;

                            if ((itemOffset - Math.Truncate(itemOffset)).ToString("0.0").Contains(".5")) {
                                (item as ComboBoxItem).IsEnabled = chkHalfScale.IsChecked.Value;
                            }
                        }
                    }

                    ComboBoxItem selectedItem = cbOffsetTemp.SelectedItem as ComboBoxItem;
                    double offset = (float)selectedItem.Tag - Math.Truncate((float)selectedItem.Tag);

                    if (offset.ToString("0.0").Contains(".5") && chkHalfScale.IsChecked == false) {

                        // Setting Text selects the matching item while the drop-down is closed, so
                        // CbOffsetTemp_SelectionChanged ignores it; the explicit send below takes
                        // its place.
                        cbOffsetTemp.Text = Math.Truncate((float)selectedItem.Tag).ToString("0.0");

                        result = _config.SetDeviceParameters(Smart.DeviceEnum.Thermostat, Thermostat.ZoneID, Thermostat.DeviceID, new Dictionary<string, object>() { { "offset", (float)Math.Truncate((float)selectedItem.Tag) } });
                    }
                }
            }
        }

        /// <summary>
        /// Checks the if the event is triggered by a TextBox and return the errorcode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="number">'Output' parameter for the number variable.</param>
        /// <returns><para>0(Ok),1(Range),2(Invalid),3(Empty),4(Invalid textBox).</para></returns>
        /// <remarks>[0(Ok),1(Range),2(Invalid),3(Empty),4(Invalid textBox)]</remarks>
        private int CheckVoltInput(object sender, out int? number) {
            // Accepts whole numbers from 0 to 100 inclusive. For example, "42" returns 0 and sets
            // number to 42, "150" or "-5" clears the box and returns 1, and "abc" clears it and
            // returns 2. Empty text returns 3 without changing the box, and number stays null on
            // every code except 0.
            number = null;
            if (sender is TextBox) {
                TextBox tb = sender as TextBox;

                if (string.IsNullOrEmpty(tb.Text)) {
                    return 3;
                } else {
                    if (int.TryParse(tb.Text, out int value)) {

                        if (value < 0 || value > 100) {
                            // Clearing the box raises its TextChanged again, and the now-empty
                            // text returns 3.
                            tb.Text = "";
                            return 1;
                        } else {
                            number = value;
                            return 0;
                        }

                    } else {
                        tb.Text = "";
                        return 2;
                    }
                }
            } else return 4;
        }

        /// <summary>
        /// The value is written straight onto Thermostat.FcuId, not sent through the profile. Empty
        /// text stores null, 1 to 999 is stored, and anything else clears the box, stores null and
        /// shows a message.
        /// </summary>
        private void tbFcuId_TextChanged(object sender, TextChangedEventArgs e) {

            if (string.IsNullOrEmpty(tbFcuId.Text)) Thermostat.FcuId = null;
            else {
                if (int.TryParse(tbFcuId.Text, out int value)) {

                    if (value < 1 || value > 999) {
                        Thermostat.FcuId = null;
                        // The cleared text raises this handler again, which then takes the
                        // empty-text branch.
                        tbFcuId.Text = "";
                        AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Thermostat FCU ID", "FCU ID can only be between 1 - 999");
                    }
                    else Thermostat.FcuId = value;

                }
                else {
                    Thermostat.FcuId = null;
                    tbFcuId.Text = "";
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Thermostat FCU ID", "FCU ID is not a valid number.");
                }
            }

        }


        private void tbfan_l_TextChanged(object sender, TextChangedEventArgs e) {
            // Each voltage handler pairs CheckVoltInput with SetVolts, so empty or rejected text
            // stores null for that level.
            int result = CheckVoltInput(sender, out int? number);

            Thermostat.FanVLow = SetVolts(result, "Fan(Low)", number);
        }

        private void tbfan_m_TextChanged(object sender, TextChangedEventArgs e) {
            int result = CheckVoltInput(sender, out int? number);

            Thermostat.FanVMid = SetVolts(result, "Fan(Mid)", number);
        }

        private void tbfan_h_TextChanged(object sender, TextChangedEventArgs e) {
            int result = CheckVoltInput(sender, out int? number);

            Thermostat.FanVHigh = Thermostat.FanVHigh = SetVolts(result, "Fan(High)", number);

        }

        private void tbchw_l_TextChanged(object sender, TextChangedEventArgs e) {
            int result = CheckVoltInput(sender, out int? number);

            Thermostat.ChwVLow = SetVolts(result, "CHW(Low)", number);
        }

        private void tbchw_m_TextChanged(object sender, TextChangedEventArgs e) {
            int result = CheckVoltInput(sender, out int? number);

            // Like the other voltage handlers, only a successful check keeps a number on the
            // thermostat.
            Thermostat.ChwVMid = SetVolts(result, "CHW(Mid)", number);
        }

        private void tbchw_h_TextChanged(object sender, TextChangedEventArgs e) {
            int result = CheckVoltInput(sender, out int? number);

            Thermostat.ChwVHigh = SetVolts(result, "CHW(High)", number);
        }

        private void tblthw_l_TextChanged(object sender, TextChangedEventArgs e) {
            int result = CheckVoltInput(sender, out int? number);

            Thermostat.LthwVLow = SetVolts(result, "LTHW(Low)", number);
        }

        private void tblthw_m_TextChanged(object sender, TextChangedEventArgs e) {
            int result = CheckVoltInput(sender, out int? number);

            // Same pattern for the LTHW levels; the label passed in names the field in any
            // message.
            Thermostat.LthwVMid = SetVolts(result, "LTHW(Mid)", number);
        }

        private void tblthw_h_TextChanged(object sender, TextChangedEventArgs e) {
            int result = CheckVoltInput(sender, out int? number);

            Thermostat.LthwVHigh = SetVolts(result, "LTHW(High)", number);
        }

        /// <summary>
        /// Turns a CheckVoltInput code into the value to store. Code 0 returns the parsed number, 1
        /// and 2 show a message naming the field, e.g. "Fan(Low) can only be between 0 - 100", and
        /// 3 and 4 return null with no message.
        /// </summary>
        private int? SetVolts(int result, string txt, int? value) {
            switch (result) {
                case 0:
                    return value;
                case 1:
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox($"Thermostat {txt}", $"{txt} can only be between 0 - 100");
                    break;
                case 2:
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox($"Thermostat {txt}", $"{txt} is not a valid number.");
                    break;
                default:
                    break;
            }
            return null;
        }

    }

}
