/*
 * A WPF control for editing one sensor in one room of a configuration profile. The full
 * constructor fills the combo boxes and then copies the sensor's current values into them. Each
 * edit handler finds the profile in GlobalVariables.ProvisionListItems by ConfigurationID and
 * writes the change through a ConfigurationSettings method. The combo handlers act only while
 * their drop-down is open, so values set in code, as in the constructor, are not written back.
 * Removing a sensor asks for confirmation and then has the parent room control reload its sensors.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CyvoVel.Auto_Provisioning.Smart;

#endregion

namespace CyvoVel.Auto_Provisioning.Configuration_Profiles
{
	/// <summary>
	/// Interaction logic for SensorConfigurationControl.xaml
	/// </summary>
	public partial class SensorConfigurationControl : UserControl
	{
		#region Variables

		/// <summary>
		/// Backs DeviceID. The handlers here read and write Sensor.DeviceID, not this field.
		/// </summary>
		int _deviceID;
		ConfigurationProfileUserControl _masterParent;
		/// <summary>
		/// Room control whose LoadSensors is called after a successful removal. It stays null when
		/// the parameterless constructor is used.
		/// </summary>
		RoomConfigurationControl _parent;

        #endregion

        #region Properties

        /// <summary>
        /// Key used by every handler to look up the owning profile. It stays 0 with the
        /// parameterless constructor.
        /// </summary>
        public int ConfigurationID { get; private set; }

		public Sensor Sensor { get; set; } = new Sensor();

		public Room Room { get; set; } = new Room();

		/// <summary>
		/// Setting this also sets txtDescription.Text, which raises TxtDescription_TextChanged and
		/// so tries a rename in the profile.
		/// </summary>
		public string Header
		{
			get
			{
				return _header;
			}
			set
			{
				_header = value;
				txtDescription.Text = value;
			}
		}

		public int DeviceID { get => _deviceID; set { _deviceID = value; } }

		#endregion

		#region Variables

		/// <summary>
		/// Set on mouse down and cleared on leave and after mouse up, so removal runs only when
		/// both the press and the release happen over the button.
		/// </summary>
		private bool _isRemoveButtonPressed = false;

		private string _header = string.Empty;

		#endregion

		#region Constructors

		public SensorConfigurationControl()
		{
			InitializeComponent();
			PopulateComboBoxDeviceID();
			PopulateComboBoxSensorMode();
		}

		/// <summary>
		/// Sensor and ConfigurationID are assigned before Header, because setting Header triggers
		/// the TextChanged handler, which needs both. The lists are filled before their Text or
		/// SelectedIndex is set, so that those values match existing items.
		/// </summary>
		public SensorConfigurationControl(int configurationId, Room room, Sensor sensor, ConfigurationProfileUserControl configControl, RoomConfigurationControl roomControl)
		{
			InitializeComponent();
			_masterParent = configControl;
			_parent = roomControl;

			ConfigurationID = configurationId;
			Room = room;
			Sensor = sensor;

			chkUseRelayTrigger.IsChecked = Sensor.EnableTriggerRelay;
			spTriggerRelay.Visibility = chkUseRelayTrigger.IsChecked.GetValueOrDefault() ? Visibility.Visible : Visibility.Collapsed;

			PopulateComboBoxDeviceID();
			PopulateComboBoxSensorMode();
			PopulateComboBoxRelays();
			// Text selects the matching item, so DeviceID 5 selects the item 5. A value outside 1
			// to 32 matches no item.
			cbDeviceId.Text = Sensor.DeviceID.ToString();
			cbSensorType.Text = Helper.GetEnumDescription(Sensor.SensorType);
			Header = Sensor.Description;

			cbDescriptionType.Items.Clear();
			// The description list depends on the sensor type, so it is rebuilt for this sensor
			// before DescriptionType is used as an index into it.
			foreach (string item in SensorEnums.GetDescriptionsBySensorMode(Sensor.SensorType)) cbDescriptionType.Items.Add(new ComboBoxItem() { Content = item });
			cbDescriptionType.SelectedIndex = Sensor.DescriptionType;

			cbTriggerRelay.Text = Sensor.TriggerRelay.ToString();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Items are boxed ints 1 to 32, which is why CbDeviceId_SelectionChanged tests
		/// SelectedItem with "is int".
		/// </summary>
		private void PopulateComboBoxDeviceID()
		{
			cbDeviceId.Items.Clear();
			for (int i = 1; i <= 32; i++)
			{
				cbDeviceId.Items.Add(i);
			}
			cbDeviceId.SelectedIndex = 0;
		}

		/// <summary>
		/// Items are sorted by their display description, not by enum value. Each Tag holds the
		/// enum value that cbSensorType_SelectionChanged casts back when writing the mode.
		/// </summary>
		private void PopulateComboBoxSensorMode()
		{
			cbSensorType.Items.Clear();
			IEnumerable<IdNamePair<int, string>> enumerable =
					from n in Enum.GetValues(typeof(SensorEnums.SensorMode)).Cast<SensorEnums.SensorMode>()
					select new IdNamePair<int, string>((int)n, Helper.GetEnumDescription(n));
			enumerable = enumerable.OrderBy(x => x.Name);
			foreach (IdNamePair<int, string> item in enumerable) cbSensorType.Items.Add(new ComboBoxItem() { Content = item.Name, Tag = (SensorEnums.SensorMode)item.ID });
			cbSensorType.SelectedIndex = 0;
		}

		private void PopulateComboBoxRelays()
		{
			cbTriggerRelay.Items.Clear();
			for (int i = 1; i <= 32; i++)
			{
				cbTriggerRelay.Items.Add(i);
			}
			cbTriggerRelay.SelectedIndex = 0;
		}

		#endregion

		#region Events

		private void BtnRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_isRemoveButtonPressed = true;
		}

		private void BtnRemove_MouseLeave(object sender, MouseEventArgs e)
		{
			_isRemoveButtonPressed = false;
			btnRemove.Opacity = 0.5;
		}

		private void BtnRemove_MouseEnter(object sender, MouseEventArgs e)
		{
			btnRemove.Opacity = 1;
		}

		/// <summary>
		/// Removal proceeds only if the press flag is still set, the profile exists and the user
		/// answers Yes. The flag is cleared in every case.
		/// </summary>
		private async void BtnRemove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_isRemoveButtonPressed)
			{
				ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
				if (_config != null)
				{
					bool? result = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Remove Sensor", String.Format("Would you like to remove this sensor '{0}' from the zone '{1}'?", Sensor.Description, Room.Description), MessageBoxButton.YesNo);
					if (result.GetValueOrDefault())
					{
						// The device is identified by zone and device ID. The room's sensor list
						// is reloaded only when the profile reports success.
						if (_config.RemoveDevice(DeviceEnum.Sensor, Sensor.ZoneID, Sensor.DeviceID) == ConfigurationSettings.DeviceResult.Successful) _parent.LoadSensors();
					}
				}
			}
			_isRemoveButtonPressed = false;
		}

		/// <summary>
		/// The profile is asked to move the sensor from its current ID to the picked one. For
		/// example, if the sensor is on 3 and the user picks 7, which another sensor already uses,
		/// the result is DeviceIDAlreadyExists and the box goes back to 3, taken from
		/// e.RemovedItems.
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
						ConfigurationSettings.DeviceResult result = _config.SetDeviceId(DeviceEnum.Sensor, Sensor.DeviceID, (int)cbDeviceId.SelectedItem);
						if (result == ConfigurationSettings.DeviceResult.Successful)
						{
							// Sensor.DeviceID changes only on success, so later calls keep using
							// the ID the profile holds.
							Sensor.DeviceID = (int)cbDeviceId.SelectedItem;
						}
						else if (result == ConfigurationSettings.DeviceResult.DeviceIDAlreadyExists)
						{
							AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Device ID In Use", "The device ID selected is currently in use by another sensor. Please ensure that each sensor has a unique ID and try again.");
							cbDeviceId.SelectedValue = e.RemovedItems[0];
						}
					}
				}
			}
		}

		/// <summary>
		/// After the new mode is stored, the description list is rebuilt for that mode. Both the
		/// box and the profile's description_type are reset to 0, because the old index may not
		/// exist in the new list.
		/// </summary>
		private void cbSensorType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbSensorType.SelectedItem != null && cbSensorType.IsDropDownOpen)
			{
				if (cbSensorType.SelectedItem is ComboBoxItem)
				{
					ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
					if (_config != null)
					{
						ConfigurationSettings.DeviceResult result = _config.SetDeviceParameters(DeviceEnum.Sensor, Sensor.ZoneID, Sensor.DeviceID, (SensorEnums.SensorMode)((ComboBoxItem)cbSensorType.SelectedItem).Tag);
						if (result == ConfigurationSettings.DeviceResult.Successful)
						{
							cbDescriptionType.Items.Clear();
							foreach (string item in SensorEnums.GetDescriptionsBySensorMode((SensorEnums.SensorMode)((ComboBoxItem)cbSensorType.SelectedItem).Tag)) cbDescriptionType.Items.Add(new ComboBoxItem() { Content = item });
							cbDescriptionType.SelectedIndex = 0;
							result = _config.SetDeviceParameters(DeviceEnum.Sensor, Sensor.ZoneID, Sensor.DeviceID, new Dictionary<string, object>() { { "description_type", 0 } });
						}
					}
				}
			}
		}

		/// <summary>
		/// Blank or whitespace-only text opens a text entry dialog repeatedly until a non-blank
		/// name is accepted. Cancelling shows the warning and loops again. Assigning the accepted
		/// text re-enters this handler with that text before the rename further down runs.
		/// </summary>
		private async void TxtDescription_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (txtDescription == null || Sensor == null) return;
			if (String.IsNullOrEmpty(txtDescription.Text) || String.IsNullOrWhiteSpace(txtDescription.Text))
			{
				await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Sensor Description", "A description for a sensor cannot be empty.");
                bool completedTextEntry = false;
                while(completedTextEntry == false)
                {
                    await AutoSetupWindow.Current.profileTextEntry.Show("Rename Sensor", txtDescription.Text);
                    if (AutoSetupWindow.Current.profileTextEntry.DialogResult == true)
                    {
                        if (!String.IsNullOrEmpty(AutoSetupWindow.Current.profileTextEntry.Text) && !String.IsNullOrWhiteSpace(AutoSetupWindow.Current.profileTextEntry.Text))
                        {
                            completedTextEntry = true;
                            txtDescription.Text = AutoSetupWindow.Current.profileTextEntry.Text;
                            break;
                        }
                    }
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Sensor Description", "A description for a sensor cannot be empty.");
                }
			}
			// At design time there is no profile list to update, so only the text changes.
			if (!StaticVariables.DesignTime)
			{
				ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
				if (_config != null)
				{
					// The local Description is updated only when the profile accepts the rename.
					if (_config.RenameDevice(DeviceEnum.Sensor, Sensor.ZoneID, Sensor.DeviceID, txtDescription.Text) == ConfigurationSettings.DeviceResult.Successful) Sensor.Description = txtDescription.Text;
				}
			}
		}

		/// <summary>
		/// Stores the picked relay number under "trigger_relay". Sensor.TriggerRelay on the local
		/// object is not changed here.
		/// </summary>
		private void cbTriggerRelay_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbTriggerRelay.SelectedItem != null && cbTriggerRelay.IsDropDownOpen)
			{
				if (cbTriggerRelay.SelectedItem is int)
				{
					ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
					if (_config != null)
					{
						ConfigurationSettings.DeviceResult result = _config.SetDeviceParameters(DeviceEnum.Sensor, Sensor.ZoneID, Sensor.DeviceID, new Dictionary<string, object>() { { "trigger_relay", (int)cbTriggerRelay.SelectedItem } });
					}
				}
			}
		}

		/// <summary>
		/// The relay picker is shown or hidden to match the box. The nullable checked state is
		/// stored under "use_trigger_relay".
		/// </summary>
		private void chkUseRelayTrigger_Click(object sender, RoutedEventArgs e)
		{
			if (chkUseRelayTrigger != null)
			{
				spTriggerRelay.Visibility = chkUseRelayTrigger.IsChecked.GetValueOrDefault() ? Visibility.Visible : Visibility.Collapsed;
				ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
				if (_config != null)
				{
					ConfigurationSettings.DeviceResult result = _config.SetDeviceParameters(DeviceEnum.Sensor, Sensor.ZoneID, Sensor.DeviceID, new Dictionary<string, object>() { { "use_trigger_relay", chkUseRelayTrigger.IsChecked } });
				}
			}
		}

		/// <summary>
		/// Stores the position in the mode-dependent description list, not its text, under
		/// "description_type".
		/// </summary>
		private void cbDescriptionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cbDescriptionType.SelectedItem != null && cbDescriptionType.IsDropDownOpen)
			{
				if (cbDescriptionType.SelectedItem is ComboBoxItem)
				{
					ConfigurationSettings _config = GlobalVariables.ProvisionListItems.ConfigurationProfile.Find(config => config.ConfigurationProfileID == ConfigurationID);
					if (_config != null)
					{
						ConfigurationSettings.DeviceResult result = _config.SetDeviceParameters(DeviceEnum.Sensor, Sensor.ZoneID, Sensor.DeviceID, new Dictionary<string, object>() { { "description_type", cbDescriptionType.SelectedIndex } });
					}
				}
			}
		}

		#endregion
	}
}
