/*
 * Edits one blind of a room inside a configuration profile: its window flag, device ID, direction
 * mode and description, plus removal. Each edit looks up the profile in
 * GlobalVariables.ProvisionListItems.ConfigurationProfile by ConfigurationID and calls one of its
 * device methods. Only a Successful result updates the local Blind or makes the owning
 * RoomConfigurationControl reload its blinds. The combo box handlers act only while the drop-down
 * is open, so values the code sets itself are not written back to the profile. Removal needs a
 * left press and release both on the remove button, followed by a confirmed dialog.
 */
using CyvoVel.Auto_Provisioning.Smart;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyvoVel.Auto_Provisioning.Configuration_Profiles
{
    /// <summary>
    /// Interaction logic for BlindConfigurationControl.xaml
    /// </summary>
    public partial class BlindConfigurationControl : UserControl
    {
        /// <summary>
        /// Backing field for DeviceID; the edit handlers use Blind.DeviceID instead of this value.
        /// </summary>
        private int _deviceID = 0;

        /// <summary>
        /// Set by a left press on the remove button and cleared on leave or release, so a release
        /// only removes after a press that stayed on the button.
        /// </summary>
        private bool _isRemoveButtonPressed = false;

        #region ConfigurationControl Properties

        /// <summary>
        /// The ID of the configuration profile that is being worked on.
        /// </summary>
        public int ConfigurationID { get; private set; }

        private string _header = string.Empty;
        private Blind _blind = new Blind();
        private Room _room = new Room();
        private ConfigurationProfileUserControl _masterParent;
        /// <summary>
        /// Room control whose LoadBlinds is called after a successful window-flag change or
        /// removal.
        /// </summary>
        private RoomConfigurationControl _parent;

        /// <summary>
        /// The Blind object that the configuration page should be generated for.
        /// </summary>
        public Blind Blind
        {
            get => _blind;
            set => _blind = value;
        }

        /// <summary>
        /// The room object that the Blind belongs to.
        /// </summary>
        public Room Room
        {
            get => _room;
            set => _room = value;
        }

        /// <summary>
        /// The header description of this control.
        /// </summary>
        public string Header
        {
            get => _header;
            set
            {
                _header = value;
                // Setting the text box raises TxtDescription_TextChanged, so assigning Header also
                // sends a rename to the profile.
                txtDescription.Text = value;
            }
        }
        public int DeviceID
        {
            get => _deviceID;
            set
            {
                _deviceID = value;

            }
        }

        #endregion ConfigurationControl Properties

        #region Initialisation

        /// <summary>
        /// Initialises the blind configuration control with the device ID list.
        /// </summary>
        public BlindConfigurationControl()
        {
            InitializeComponent();
            // Only the device ID list is filled here; the direction list stays empty.
            PopulateComboBoxDeviceID();

        }

        /// <summary>
        /// Initialises the blind configuration control for that particular blind object and ties it up with the required configuration ID.
        /// </summary>
        /// <param name="configurationId">The ID of the configuration profile that is being worked on.</param>
        /// <param name="room">The room that the blind belongs to.</param>
        /// <param name="blind">The Blind object that the UI is being generated for.</param>
        /// <param name="configControl">The configuration profile control that hosts this control.</param>
        /// <param name="roomControl">The room control that holds this control.</param>
        public BlindConfigurationControl(int configurationId, Room room, Blind blind, ConfigurationProfileUserControl configControl, RoomConfigurationControl roomControl)
        {
            InitializeComponent();
            _masterParent = configControl;
            _parent = roomControl;
            ConfigurationID = configurationId;
            Room = room;
            Blind = blind;

            // Both lists are filled before their Text is set below, so the text can match an
            // existing item; the drop-downs are closed, so the selection handlers do not write
            // back.
            PopulateComboBoxBlindDirection();
            PopulateComboBoxDeviceID();

            chkIsWindow.IsChecked = Blind.IsWindow;

            // A device ID of 7 shows as "7", matching the int item 7 added by
            // PopulateComboBoxDeviceID.
            cbDeviceId.Text = Blind.DeviceID.ToString();
            cbBlindDirection.Text = Helper.GetEnumDescription(Blind.BlindDirectionMode);
            // Assigned after ConfigurationID and Blind are set, because the text change it raises
            // renames this blind in the profile using those values.
            Header = Blind.Description;
        }

        #endregion Initialisation

        #region ComboBox Events
        private void chkIsWindow_Click(object sender, RoutedEventArgs e)
        {
            // The profile is looked up again on every click; if none matches, the box stays
            // toggled but nothing is stored.
            var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID== ConfigurationID);

            if (_config != null)
            {
                // Sends the checkbox's nullable bool under the "is_window" key; Blind.IsWindow is
                // not changed here, and the room reloads its blinds on success.
                if (_config.SetDeviceParameters(DeviceEnum.Blind, Blind.ZoneID, Blind.DeviceID,new Dictionary<string,object> { {"is_window",chkIsWindow.IsChecked } }) == ConfigurationSettings.DeviceResult.Successful)
                {
                    _parent.LoadBlinds();
                }
            }
        }

        /// <summary>
        /// Populates all the enums for the Blind Direction Mode.
        /// </summary>
        private void PopulateComboBoxBlindDirection()
        {
            cbBlindDirection.Items.Clear();

            // Pairs each enum member's numeric value with its description text.
            var modeItems = Enum.GetValues(typeof(Blind.BlindDirectionModeEnum))
                .Cast<Blind.BlindDirectionModeEnum>()
                .Select(n => new { ID = (int)n, Name = Helper.GetEnumDescription(n) });

            // Items are sorted by description, not by value; the Tag keeps the enum value, so the
            // selection handler reads the mode from the Tag whatever the order.
            foreach (var mode in modeItems.OrderBy(x => x.Name))
            {
                cbBlindDirection.Items.Add(new ComboBoxItem { Content = mode.Name, Tag = (Blind.BlindDirectionModeEnum)mode.ID });
            }

            // Selects the first description alphabetically; the constructor then replaces it
            // through Text.
            cbBlindDirection.SelectedIndex = 0;
        }

        private void PopulateComboBoxDeviceID()
        {
            cbDeviceId.Items.Clear();

            // Adds IDs 1 to 32 inclusive as int items, which CbDeviceId_SelectionChanged depends
            // on through its int pattern match.
            for (int i = 1; i <= 32; i++)
            {
                cbDeviceId.Items.Add(i);
            }

            cbDeviceId.SelectedIndex = 0;
        }

        #endregion ComboBox Events

        #region Remove Button Events

        private void BtnRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isRemoveButtonPressed = true;
        }

        private void BtnRemove_MouseLeave(object sender, MouseEventArgs e)
        {
            _isRemoveButtonPressed = false;
            // Dims the button to half opacity; MouseEnter brings it back to full.
            btnRemove.Opacity = 0.5;
        }

        private void BtnRemove_MouseEnter(object sender, MouseEventArgs e)
        {
            btnRemove.Opacity = 1;
        }

        private async void BtnRemove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release without an earlier press on the button does nothing except reset the flag.
            if (_isRemoveButtonPressed)
            {
                ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);

                if (_config != null)
                {
                    // The dialog is awaited, and only a Yes answer goes on to RemoveDevice.
                    if (await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Remove Blind", "Would you like to remove this blind '" + Blind.Description + "' from the zone '" + Room.Description + "'?", MessageBoxButton.YesNo) == true)
                    {
                        if (_config.RemoveDevice(DeviceEnum.Blind, Blind.ZoneID, Blind.DeviceID) == ConfigurationSettings.DeviceResult.Successful)
                        {
                            _parent.LoadBlinds();
                        }
                    }
                }
            }
            // Cleared after every release, whether or not a blind was removed.
            _isRemoveButtonPressed = false;
        }

        #endregion Remove Button Events

        #region ComboBox Turned Textbox Events
        private void CbDeviceId_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The open drop-down check lets only user picks through, so the reset to the old value
            // below does not call back into the profile.
            if (cbDeviceId.SelectedItem != null && cbDeviceId.IsDropDownOpen)
            {
                if (cbDeviceId.SelectedItem is int newDeviceID)
                {
                    var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);

                    if (_config != null)
                    {
                        // Passes the blind's current ID and the new one. For example, moving blind
                        // 3 to 5 while another blind uses 5 returns DeviceIDAlreadyExists, shows
                        // the message and puts 3 back from RemovedItems[0].
                        var result = _config.SetDeviceId(DeviceEnum.Blind, Blind.DeviceID, newDeviceID);
                        if (result == ConfigurationSettings.DeviceResult.Successful)
                        {
                            Blind.DeviceID = (int)cbDeviceId.SelectedItem;
                        }
                        else if (result == ConfigurationSettings.DeviceResult.DeviceIDAlreadyExists)
                        {
                            AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Device ID In Use", "The device ID selected is currently in use by another blind. Please ensure that each blind has a unique ID and try again.");
                            cbDeviceId.SelectedValue = e.RemovedItems[0];
                        }

                    }
                }
            }
        }

        private async void TxtDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            // txtDescription can still be null while InitializeComponent is loading the XAML and
            // raising this event.
            if (txtDescription == null || Blind == null) return;

            // Catches empty and whitespace-only names before any rename is sent.
            if (string.IsNullOrEmpty(txtDescription.Text) || string.IsNullOrWhiteSpace(txtDescription.Text))
            {
                await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Blind Description", "A description for a blind cannot be empty.");
                var completedTextEntry = false;
                // Keeps prompting until a non-blank name is confirmed; a cancel or a blank entry
                // shows the warning and prompts again.
                while (!completedTextEntry)
                {
                    await AutoSetupWindow.Current.profileTextEntry.Show("Rename Blind", txtDescription.Text);

                    if (AutoSetupWindow.Current.profileTextEntry.DialogResult == true)
                    {
                        if (!string.IsNullOrEmpty(AutoSetupWindow.Current.profileTextEntry.Text) && !string.IsNullOrWhiteSpace(AutoSetupWindow.Current.profileTextEntry.Text))
                        {
                            completedTextEntry = true;
                            // Assigning the text raises this handler again with the new name, and
                            // that nested call sends the rename; this call then carries on and
                            // renames with the same text.
                            txtDescription.Text = AutoSetupWindow.Current.profileTextEntry.Text;
                            break;
                        }
                    }

                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Blind Description", "A description for a blind cannot be empty.");
                }

            }
            // Skipped at design time so the designer does not touch the global profile list.
            if (!StaticVariables.DesignTime)
            {
                var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);

                if (_config != null)
                {
                    // Blind.Description changes only when the profile accepts the rename;
                    // otherwise the text box shows the new name while the Blind keeps the old one.
                    if (_config.RenameDevice(DeviceEnum.Blind, Blind.ZoneID, Blind.DeviceID, txtDescription.Text) == ConfigurationSettings.DeviceResult.Successful) Blind.Description = txtDescription.Text;
                }
            }
        }

        #endregion

        private void cbBlindDirection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same open drop-down guard as the device ID box, so setting Text in the constructor
            // or in the reset below causes no write.
            if (cbBlindDirection.SelectedItem != null && cbBlindDirection.IsDropDownOpen)
            {
                if (cbBlindDirection.SelectedItem is ComboBoxItem modeItem)
                {
                    var _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);

                    if (_config != null)
                    {
                        // The mode comes from the item's Tag, not from its displayed text.
                        var result = _config.SetDeviceParameters(DeviceEnum.Blind, Blind.ZoneID, Blind.DeviceID,(Blind.BlindDirectionModeEnum)modeItem.Tag);
                        // A refused change puts the box back on the blind's mode.
                        if (result == ConfigurationSettings.DeviceResult.Successful) Blind.BlindDirectionMode = (Blind.BlindDirectionModeEnum)modeItem.Tag;
                        else cbBlindDirection.Text = Helper.GetEnumDescription(Blind.BlindDirectionMode);
                    }
                } 
            }
        }
    }
}
