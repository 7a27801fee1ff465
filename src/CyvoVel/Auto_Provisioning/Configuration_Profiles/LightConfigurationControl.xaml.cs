/*
 * Edits one light of a room inside a provisioning configuration profile: its device ID, light
 * mode, description, brightness range and step size, and lets the user remove it. The constructor
 * fills each combo box with its allowed values, then shows the stored light by setting each box's
 * Text. Each handler finds the profile in GlobalVariables.ProvisionListItems by ConfigurationID.
 * It then either asks that profile to change the device, keyed by the light's zone and device ID
 * (ID, mode, name, removal), or writes straight to the Light object (levels, step). The device ID,
 * mode and step handlers act only while their drop-down is open, while the level handlers act on
 * every selection change and are guarded by CheckLightLevels.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyvoVel.Auto_Provisioning.Smart;

namespace CyvoVel.Auto_Provisioning.Configuration_Profiles
{
    /// <summary>
    /// Interaction logic for LightConfigurationControl.xaml
    /// </summary>
    public partial class LightConfigurationControl : UserControl
    {
        /// <summary>
        /// Set on mouse down and cleared on leave and after release, so removal needs both the
        /// press and the release to happen over the button without leaving it.
        /// </summary>
        bool _isRemoveButtonPressed = false; 

        string _header = string.Empty; 
        int _deviceID;

        /// <summary>
        /// Read only for its lighting comms type when the device ID list is built.
        /// </summary>
        ConfigurationProfileUserControl _masterParent;
        /// <summary>
        /// Asked to reload its lights after this light is removed from the profile.
        /// </summary>
        RoomConfigurationControl _parent;

        /// <summary>
        /// Every handler that changes the light uses this to find its profile in the global list;
        /// if no profile matches, those handlers change nothing.
        /// </summary>
        public int ConfigurationID { get; private set; }
        private Auto_Provisioning.Smart.Light _light = new Auto_Provisioning.Smart.Light();
        public Auto_Provisioning.Smart.Light Light
        {
            get { return _light; }
            set { _light = value; }
        }
        private Auto_Provisioning.Smart.Room _room = new Auto_Provisioning.Smart.Room();
        public Auto_Provisioning.Smart.Room Room
        {
            get { return _room; }
            set { _room = value; }
        }
        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                // When the new text differs, this raises TxtDescription_TextChanged, which can
                // rename the device in the profile.
                txtDescription.Text = value; 
            }
        }
        public int DeviceID
        {
            get { return _deviceID; }
            set
            {
                _deviceID = value;
            }
        }

        /// <summary>
        /// With no profile control, the device ID list runs from 1 to 64, and the level and step
        /// lists are left empty.
        /// </summary>
        public LightConfigurationControl()
        {
            InitializeComponent();
            PopulateComboBoxDeviceID(); 
            PopulateComboBoxLightType();
        }

        public LightConfigurationControl(int configurationId, Auto_Provisioning.Smart.Room room, Auto_Provisioning.Smart.Light light, ConfigurationProfileUserControl configControl, RoomConfigurationControl roomControl)
        {
            InitializeComponent();

            this._masterParent = configControl;
            this._parent = roomControl;
            this.ConfigurationID = configurationId;
            this.Room = room;

            // Runs after _masterParent is set so the ID range follows the profile's comms type.
            PopulateComboBoxDeviceID();
            PopulateComboBoxLightType();
            PopulateComboBoxBrightnessLevels();
            PopulateComboBoxStepIncrement();
            // Assigned once the lists hold their defaults, so the level handlers that fire while
            // they are filled cannot write those defaults into the stored light.
            this.Light = light;

            // Setting Text selects the matching entry. The device ID and type handlers ignore this
            // because their drop-downs are closed, but the level handlers run, check the range and
            // write the value back into Light.
            cbDeviceId.Text = Light.DeviceID.ToString();
            // The type list shows descriptions, so the stored mode is matched by its description
            // text.
            cbLightType.Text = Helper.GetEnumDescription(Light.LightType);
            Header = Light.Description;
            cbMinLevel.Text = Light.MinBrightness.ToString();
            cbMaxLevel.Text = Light.MaxBrightness.ToString();
            // There is no list entry for 4 or less, so such a value leaves the box on 5 while
            // Light.StepIncrement keeps its stored value.
            if (Light.StepIncrement > 4) cbStepLevel.Text = Light.StepIncrement.ToString();
        }

        /// <summary>
        /// The minimum list holds 0 to 99 and the maximum list 1 to 100, so the defaults of 0 and
        /// 100 pass the range check. While the minimum is selected the maximum is still empty, so
        /// the check returns null; selecting 100 for the maximum then returns true, and its handler
        /// writes it into the current Light.
        /// </summary>
        private void PopulateComboBoxBrightnessLevels()
        {
            cbMinLevel.Items.Clear();
            cbMaxLevel.Items.Clear();

            for (int i = 0; i <= 99; i++)
            {
                cbMinLevel.Items.Add(i);
            }
            for (int i = 1; i <= 100; i++)
            {
                cbMaxLevel.Items.Add(i);
            }

            cbMinLevel.SelectedIndex = 0;
            cbMaxLevel.SelectedIndex = cbMaxLevel.Items.Count - 1;
        }

        private void PopulateComboBoxStepIncrement()
        {
            cbStepLevel.Items.Clear();

            // Offers steps 5 to 15, and index 0 selects 5.
            for (int i = 5; i <= 15; i++)
            {
                cbStepLevel.Items.Add(i);
            }

            cbStepLevel.SelectedIndex = 0; 

        }

        private void PopulateComboBoxDeviceID()
        {
            cbDeviceId.Items.Clear();

            // A DigiTex lighting profile offers IDs 1 to 8; any other comms type, or a control
            // made without a profile, offers 1 to 64.
            int maxID = _masterParent?.ConfigurationProfile.LightingCommsType == Auto_Provisioning.Smart.ConfigurationSettings.CommsTypes.DigiTex ? 8 : 64;

            for (int i = 1; i <= maxID; i++)
            {
                cbDeviceId.Items.Add(i);
            }
            cbDeviceId.SelectedIndex = 0;
        }

        private void PopulateComboBoxLightType()
        {
            cbLightType.Items.Clear();
            // Each enum value is paired with its description; the value goes through int and is
            // cast back for the Tag.
            var lightModes = from Auto_Provisioning.Smart.Light.LightMode n in Enum.GetValues(typeof(Auto_Provisioning.Smart.Light.LightMode))
                             select new { ID = (int)n, Name = Helper.GetEnumDescription(n) };

            // Items are sorted by description, so index 0 is the alphabetically first description,
            // not the first enum value.
            foreach (var item in lightModes.OrderBy(x => x.Name))
            {
                // The Tag holds the enum value that CbLightType_SelectionChanged sends to the
                // profile.
                cbLightType.Items.Add(new ComboBoxItem() { Content = item.Name, Tag = (Auto_Provisioning.Smart.Light.LightMode)item.ID });
            }
            cbLightType.SelectedIndex = 0;
        }

        private void BtnRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isRemoveButtonPressed = true;
        }

        private void BtnRemove_MouseLeave(object sender, MouseEventArgs e)
        {
            _isRemoveButtonPressed = false;
            // Dims the button on leave; MouseEnter restores full opacity.
            btnRemove.Opacity = 0.5;
        }

        private void BtnRemove_MouseEnter(object sender, MouseEventArgs e)
        {
            btnRemove.Opacity = 1;
        }

        /// <summary>
        /// A release counts only if the press flag is still set. It asks for confirmation, then
        /// removes the light from the profile by zone and device ID. Only when the profile reports
        /// Successful does the room control reload its lights.
        /// </summary>
        private async void BtnRemove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isRemoveButtonPressed)
            {
                ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
                if (_config != null)
                {
                    var response = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Remove Light", $@"Would you like to remove this light '{Light.Description}' from the zone '{Room.Description}'?", MessageBoxButton.YesNo);
                    if (response == true)
                    {
                        if (_config.RemoveDevice(Auto_Provisioning.Smart.DeviceEnum.Light, Light.ZoneID, Light.DeviceID) == ConfigurationSettings.DeviceResult.Successful)
                        {
                            _parent.LoadLights();
                        }
                    }
                }
            }
            // Cleared whatever the outcome, so the next removal needs a fresh press.
            _isRemoveButtonPressed = false;
        }

        /// <summary>
        /// Acts only on a user pick from the open list. Light.DeviceID still holds the old ID, so
        /// the old and new IDs both go to SetDeviceId, and the light takes the new ID only on
        /// success.
        /// </summary>
        private void CbDeviceId_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbDeviceId.SelectedItem != null && cbDeviceId.IsDropDownOpen)
            {
                if (cbDeviceId.SelectedItem is int)
                {
                    ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
                    if (_config != null)
                    {
                        ConfigurationSettings.DeviceResult iResult = _config.SetDeviceId(Auto_Provisioning.Smart.DeviceEnum.Light, Light.DeviceID, Convert.ToInt16(cbDeviceId.SelectedItem), Light.ZoneID);
                        if (iResult == ConfigurationSettings.DeviceResult.Successful)
                        {
                            Light.DeviceID = Convert.ToInt16(cbDeviceId.SelectedItem);
                        }
                        else if (iResult == ConfigurationSettings.DeviceResult.DeviceIDAlreadyExists)
                        {
                            AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Device ID In Use", "The device ID selected is currently in use by another light. Please ensure that each light has a unique ID and try again.");
                            // Reselects the ID that was just replaced. For example, picking an ID
                            // the profile reports as in use puts the box back on the light's
                            // current ID.
                            cbDeviceId.SelectedValue = e.RemovedItems[0];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the mode from the chosen item's Tag to the profile for this light's zone and
        /// device ID.
        /// </summary>
        private void CbLightType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbLightType.SelectedItem != null && cbLightType.IsDropDownOpen)
            {
                if (cbLightType.SelectedItem is ComboBoxItem)
                {
                    ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID); 
                    if (_config != null)
                    {
                        ConfigurationSettings.DeviceResult iResult = _config.SetDeviceParameters(Auto_Provisioning.Smart.DeviceEnum.Light, Light.ZoneID, Light.DeviceID, (Auto_Provisioning.Smart.Light.LightMode)(cbLightType.SelectedItem as ComboBoxItem).Tag);
                    }
                }
            }
        }

        private async void TxtDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Returns early if the text box or the light is null.
            if (txtDescription == null || Light == null) return;

            // A blank name shows a notice, then keeps reopening the rename dialog until the user
            // confirms non-blank text. Cancelling or entering blank text shows the notice again
            // and loops.
            if (string.IsNullOrEmpty(txtDescription.Text) || string.IsNullOrWhiteSpace(txtDescription.Text))
            {
                await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Light Description", "A description for a light cannot be empty.");
                bool completedTextEntry = false;
                while (!completedTextEntry)
                {
                    await AutoSetupWindow.Current.profileTextEntry.Show("Rename Light", txtDescription.Text);
                    if (AutoSetupWindow.Current.profileTextEntry.DialogResult == true)
                    {
                        if (!string.IsNullOrEmpty(AutoSetupWindow.Current.profileTextEntry.Text) && !string.IsNullOrWhiteSpace(AutoSetupWindow.Current.profileTextEntry.Text))
                        {
                            completedTextEntry = true;
                            // Assigning the text raises this handler again with the new name,
                            // which renames the device; this call then goes on and renames it with
                            // the same text.
                            txtDescription.Text = AutoSetupWindow.Current.profileTextEntry.Text;
                            break;
                        }
                    }
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Light Description", "A description for a light cannot be empty.");
                }
            }
            // Skips the profile update in the designer.
            if (!StaticVariables.DesignTime)
            {
                ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
                if (_config != null)
                {
                    // Light.Description changes only when the profile accepts the rename.
                    if (_config.RenameDevice(DeviceEnum.Light, Light.ZoneID, Light.DeviceID, txtDescription.Text) == ConfigurationSettings.DeviceResult.Successful) Light.Description = txtDescription.Text;
                }
            }
        }

        /// <summary>
        /// Acts only on a user pick from the open list.
        /// </summary>
        private void cbStepLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbStepLevel.SelectedItem != null && cbStepLevel.IsDropDownOpen)
            {
                if (cbStepLevel.SelectedItem is int)
                {
                    ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
                    if (_config != null)
                    {
                        // Writes straight into Light; the profile lookup only decides whether the
                        // write happens.
                        Light.StepIncrement = Convert.ToInt16(cbStepLevel.SelectedItem);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every selection change, including ones made in code.
        /// </summary>
        private void cbMinLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool? bLightLevels = CheckLightLevels();
            if (bLightLevels == true)
            {
                ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
                if (_config != null)
                {
                    Light.MinBrightness = Convert.ToInt16(cbMinLevel.SelectedItem);
                }
            }
            else if (bLightLevels == false)
            {
                // Reselecting the previous value raises this handler again; that value passes the
                // check and is written back. For example, with a maximum of 40, picking 40 as the
                // minimum is refused and the old minimum returns.
                cbMinLevel.SelectedValue = e.RemovedItems[0];
                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Light Minimum Level", "Value cannot be more than or equal to Maximum.");
            }
        }

        private void cbMaxLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool? bLightLevels = CheckLightLevels();
            if (bLightLevels == true)
            {
                ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
                if (_config != null)
                {
                    Light.MaxBrightness = Convert.ToInt16(cbMaxLevel.SelectedItem);
                }
            }
            else if (bLightLevels == false)
            {
                cbMaxLevel.SelectedValue = e.RemovedItems[0];
                // Same as the minimum: the previous maximum is restored, and the re-raised handler
                // writes it back.
                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Light Maximum Level", "Value cannot be less than or equal to Minimum");
            }
        }

        /// <summary>
        /// Returns null while either box is missing or has no selection, as happens while the lists
        /// are being filled. Returns false when min is at least max, and true otherwise. The int
        /// casts rely on the items being the ints added by PopulateComboBoxBrightnessLevels.
        /// </summary>
        private bool? CheckLightLevels()
        {
            if (cbMinLevel != null && cbMaxLevel != null && cbMinLevel.SelectedValue != null && cbMaxLevel.SelectedValue != null)
            {
                if ((int)cbMinLevel.SelectedValue >= (int)cbMaxLevel.SelectedValue)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return null; 
        }

    }
}
