/*
 * Manages the configuration profile tab: a list box of profile descriptions next to a stack of
 * editor panels, one panel per profile, all rebuilt by LoadConfigurationProfiles from
 * GlobalVariables.ProvisionListItems.ConfigurationProfile. The list box items, ConfigurationList
 * and the global profile list are kept in the same order, so one SelectedIndex addresses all
 * three. Add, rename, delete and duplicate first write every panel back into the global list with
 * SaveConfigurationSettings, then change the list and reload; a selection change only saves and
 * swaps the visible panel. Screens link to a profile by ConfigurationProfileID, with 0 meaning no
 * profile, and deleting a profile or disabling the feature resets linked screens to 0 after the
 * user confirms.
 */
using CyvoVel.Auto_Provisioning.Smart;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyvoVel.Auto_Provisioning.Configuration_Profiles
{
    /// <summary>
    /// Interaction logic for ConfigurationTabItem.xaml
    /// </summary>
    public partial class ConfigurationTabItem : UserControl
    {
        /// <summary>
        /// Editor panels in the same order as the global profile list. Each panel's Tag holds its
        /// profile's ConfigurationProfileID, which LbConfiguration_SelectionChanged uses to find
        /// the panel to show. A new list replaces this one on every load.
        /// </summary>
        public List<ConfigurationProfileUserControl> ConfigurationList { get; set; }

        public ConfigurationTabItem()
        {
            InitializeComponent();
        }

        public void LoadConfigurationProfiles()
        {
            // Nothing is selected after the rebuild, so duplicating has no source until a new
            // selection enables the button again.
            btnDuplicateProfile.IsEnabled = false;
            // The list is replaced before the list box is cleared. If clearing raises
            // SelectionChanged, the handler's else branch walks this new empty list.
            ConfigurationList = new List<ConfigurationProfileUserControl>();
            spConfigurations.Children.Clear();
            lbConfiguration.Items.Clear();
            // Items are added in profile order, so list box item index equals profile index.
            foreach (var configurations in GlobalVariables.ProvisionListItems.ConfigurationProfile)
            {
                lbConfiguration.Items.Add(new ListBoxItem() { Content = new TextBlock() { Text = configurations.Description, TextWrapping = TextWrapping.Wrap } });
            }
            // Panels start collapsed, and a later selection shows one. Last() is the panel just
            // added: it is loaded from its profile and then placed in the stack panel.
            foreach (var configurations in GlobalVariables.ProvisionListItems.ConfigurationProfile)
            {
                ConfigurationList.Add(new ConfigurationProfileUserControl() { Tag = configurations.ConfigurationProfileID, Visibility = Visibility.Collapsed });
                ConfigurationList.Last().LoadConfigurationSettings(configurations);
                spConfigurations.Children.Add(ConfigurationList.Last());
            }
            // Re-applies the enable checkbox so the profile tab and the grid column match it after
            // a reload. The event argument is null, and the handler does not read it.
            chkEnableRoomConfiguration_CheckState(AutoSetupWindow.Current.chkEnableRoomConfiguration, null);
            // The returned array is not used here.
            GetConfigurationList();
            // Refreshes the device grid after the profile list has been rebuilt.
            AutoSetupWindow.Current.screenViewControl.deviceListControl.RefreshDataGrid();
        }

        /// <summary>
        /// Gets the list of configuration names.
        /// </summary>
        public string[] GetConfigurationList()
        {
            // Example: profiles described "Lobby" and "Hall" give ["None", "Lobby", "Hall"]. A
            // profile at list index i sits at array index i + 1.
            var names = new List<string>();
            names.Add("None");
            foreach(var configuration in GlobalVariables.ProvisionListItems.ConfigurationProfile)
            {
                names.Add(configuration.Description);
            }
            return names.ToArray();
        }

        /// <summary>
        /// Handles the main window's enable checkbox and is also called from
        /// LoadConfigurationProfiles. Only unchecking checks for linked screens. If the user
        /// declines, the box is set back to checked and the method returns before any visibility
        /// changes. Otherwise the linked screens are reset to 0, and tab index 3 of tbAutoP and the
        /// grid's configuration column are shown or collapsed to match the box.
        /// </summary>
        internal async void chkEnableRoomConfiguration_CheckState(object sender, RoutedEventArgs e)
        {
            if (AutoSetupWindow.Current.chkEnableRoomConfiguration.IsChecked == false)
            {
                // A nonzero ConfigurationProfileID marks a screen as linked to some profile.
                var screensContainID = GlobalVariables.ProvisionListItems.ScreenSettings.FindAll(s => s.ConfigurationProfileID != 0);
                if(screensContainID.Count > 0)
                {
                    var result = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Configuration In Use", "Configurations have been found to be in use by devices in the provision list, by continuing will result in these devices loosing their configurations. Are you sure that you would like to disable configuration profiles?", MessageBoxButton.YesNo);
                    if (result == false)
                    {
                        AutoSetupWindow.Current.chkEnableRoomConfiguration.IsChecked = true;
                        return;
                    }
                    foreach(var screens in screensContainID)
                    {
                        screens.ConfigurationProfileID = 0;
                    }
                }
            }
            Visibility visibility = (bool)AutoSetupWindow.Current.chkEnableRoomConfiguration.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            (AutoSetupWindow.Current.tbAutoP.Items[3] as TabItem).Visibility = visibility;
            //Datagrid
            AutoSetupWindow.Current.screenViewControl.ConfigurationColumnVisibility(visibility);
        }

        private async void BtnAddConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // With 99 or more profiles the add is refused before the name prompt, so Add alone
            // never creates a 100th profile.
            if(GlobalVariables.ProvisionListItems.ConfigurationProfile.Count >= 99)
            {
               AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Add Configuration Limit", "The maximum limit for configuration profiles has been reached.");
               return;
            }
            // Waits for the name prompt to close; its DialogResult and Text are read afterwards.
            await AutoSetupWindow.Current.profileTextEntry.Show("Add Profile", null);
            if (AutoSetupWindow.Current.profileTextEntry.DialogResult == true)
            {
                if (!String.IsNullOrEmpty(AutoSetupWindow.Current.profileTextEntry.Text) && !String.IsNullOrWhiteSpace(AutoSetupWindow.Current.profileTextEntry.Text))
                {
                    // Names are compared trimmed, as they are stored, and case-insensitively. "None"
                    // is refused because GetConfigurationList already uses it as the no-profile
                    // entry.
                    if (GlobalVariables.ProvisionListItems.ConfigurationProfile.FirstOrDefault(x => x.Description.ToLower() == AutoSetupWindow.Current.profileTextEntry.Text.Trim().ToLower()) == null && AutoSetupWindow.Current.profileTextEntry.Text.Trim().ToLower() != "none")
                    {
                        // The new ID is the first four bytes of a fresh GUID read as an Int32, so
                        // it can be any int value, negative ones included.
                        var guid = Guid.NewGuid();
                        var bytes = guid.ToByteArray();
                        var id = BitConverter.ToInt32(bytes, 0);
                        // Every panel is written back while ConfigurationList[i] still matches
                        // ConfigurationProfile[i]. The reload that follows builds new panels from
                        // this saved data, so without this step edits made in a panel would be
                        // dropped.
                        for (int i = 0; i < GlobalVariables.ProvisionListItems.ConfigurationProfile.Count; i++)
                        {
                            GlobalVariables.ProvisionListItems.ConfigurationProfile[i] = ConfigurationList[i].SaveConfigurationSettings();
                        }
                        // The stored description is trimmed: "  Lobby " becomes "Lobby".
                        GlobalVariables.ProvisionListItems.ConfigurationProfile.Add(new ConfigurationSettings() { Description = AutoSetupWindow.Current.profileTextEntry.Text.Trim(), ConfigurationProfileID = id });
                        LoadConfigurationProfiles();
                    }
                    else
                    {
                        AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Add Configuration", "The description must be unique.");
                    }
                }
                else
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Add Configuration", "A description for a configuration profile cannot be empty.");
                }
            }
        }

        /// <summary>
        /// Renames the selected profile. The new name must pass the same checks as Add: it must not
        /// be empty, must be unique and must not be "None".
        /// </summary>
        private async void BtnRenameConfiguration_Click(object sender, RoutedEventArgs e)
        {
            if (lbConfiguration != null)
            {
                if (lbConfiguration.SelectedIndex > -1)
                {
                    var configs = lbConfiguration.Items.GetItemAt(lbConfiguration.SelectedIndex);
                    if (configs != null)
                    {
                        if (configs is ListBoxItem)
                        {
                            // The item's TextBlock holds the current description, which is given
                            // to the prompt as its starting text.
                            await AutoSetupWindow.Current.profileTextEntry.Show("Rename Profile", (((configs as ListBoxItem).Content as TextBlock)).Text);
                            if (AutoSetupWindow.Current.profileTextEntry.DialogResult == true)
                            {
                                if (!String.IsNullOrEmpty(AutoSetupWindow.Current.profileTextEntry.Text) && !String.IsNullOrWhiteSpace(AutoSetupWindow.Current.profileTextEntry.Text))
                                {
                                    // The same rule as Add, against every other profile.
                                    if (GlobalVariables.ProvisionListItems.ConfigurationProfile.FirstOrDefault(x => x.Description.ToLower() == AutoSetupWindow.Current.profileTextEntry.Text.Trim().ToLower() && x != GlobalVariables.ProvisionListItems.ConfigurationProfile.ElementAt(lbConfiguration.SelectedIndex)) == null && AutoSetupWindow.Current.profileTextEntry.Text.Trim().ToLower() != "none")
                                    {
                                        // The description is set on the stored profile object at
                                        // the selected index. Then each panel's state is written
                                        // back over the list and the tab is reloaded.
                                        GlobalVariables.ProvisionListItems.ConfigurationProfile.ElementAt(lbConfiguration.SelectedIndex).Description = AutoSetupWindow.Current.profileTextEntry.Text.Trim();
                                        for (int i = 0; i < GlobalVariables.ProvisionListItems.ConfigurationProfile.Count; i++)
                                        {
                                            GlobalVariables.ProvisionListItems.ConfigurationProfile[i] = ConfigurationList[i].SaveConfigurationSettings();
                                        }
                                        LoadConfigurationProfiles();
                                    }
                                    else
                                    {
                                        AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Rename Configuration", "The description must be unique.");
                                    }
                                }
                                else
                                {
                                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Rename Configuration", "A description for a configuration profile cannot be empty.");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the selected profile after one confirmation, with a second confirmation when
        /// screens use it. Declining the second one leaves both the screens and the profile
        /// unchanged.
        /// </summary>
        private async void BtnDeleteConfiguration_Click(object sender, RoutedEventArgs e)
        {
            if (lbConfiguration != null && lbConfiguration.SelectedIndex > -1)
            {
                var result = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Delete Configuration", $"Are you sure that you want to delete the configuration '{GlobalVariables.ProvisionListItems.ConfigurationProfile[lbConfiguration.SelectedIndex].Description}'?", MessageBoxButton.YesNo);
                if (result == true)
                {
                    ConfigurationSettings selected = GlobalVariables.ProvisionListItems.ConfigurationProfile[lbConfiguration.SelectedIndex];
                    // Screens are matched by the profile's ID, not by its position in the list.
                    var screensContainID = GlobalVariables.ProvisionListItems.ScreenSettings.FindAll(s => s.ConfigurationProfileID == selected.ConfigurationProfileID);
                    if (screensContainID.Count > 0)
                    {
                        var confirmInUse = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Configuration In Use", "This configuration is used by devices in the provision list, by continuing will result in these devices defaulting to global settings. Are you sure that you would like to delete this profile?", MessageBoxButton.YesNo);
                        if (confirmInUse == false)
                            return;
                        foreach (var screen in screensContainID)
                        {
                            // As the prompt states, an ID of 0 means the screen falls back to
                            // global settings.
                            screen.ConfigurationProfileID = 0;
                        }
                    }
                    // Saving happens before RemoveAt, while panel and profile indices still line
                    // up. The list box still holds the old selection, so SelectedIndex still names
                    // the profile being removed.
                    for (int i = 0; i < GlobalVariables.ProvisionListItems.ConfigurationProfile.Count; i++)
                    {
                        GlobalVariables.ProvisionListItems.ConfigurationProfile[i] = ConfigurationList[i].SaveConfigurationSettings();
                    }
                    GlobalVariables.ProvisionListItems.ConfigurationProfile.RemoveAt(lbConfiguration.SelectedIndex);
                    LoadConfigurationProfiles();
                }
            }
        }

        /// <summary>
        /// Saves every panel into the global list, collapses all of them, and shows only the panel
        /// whose Tag equals the selected profile's ID. With no selection, all panels are hidden and
        /// the delete, rename and duplicate buttons are disabled, so those handlers normally see a
        /// valid index.
        /// </summary>
        private void LbConfiguration_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lbConfiguration != null && lbConfiguration.SelectedIndex > -1)
            {
                for (int i = 0; i < GlobalVariables.ProvisionListItems.ConfigurationProfile.Count; i++)
                {
                    GlobalVariables.ProvisionListItems.ConfigurationProfile[i] = ConfigurationList[i].SaveConfigurationSettings();
                    ConfigurationList[i].Visibility = Visibility.Collapsed;
                }
                var loadConfigs = GlobalVariables.ProvisionListItems.ConfigurationProfile.ElementAt(lbConfiguration.SelectedIndex);
                if (loadConfigs is null == false)
                {
                    // Matches by ID rather than by index. Tag is an object, so both sides are
                    // compared as strings.
                    var loadPanel = ConfigurationList.FirstOrDefault(x => x.Tag.ToString() == loadConfigs.ConfigurationProfileID.ToString());
                    if (loadPanel is null == false)
                    { 
                        loadPanel.Visibility = Visibility.Visible;
                    }
                }
                btnDeleteConfiguration.IsEnabled = true;
                btnRenameConfiguration.IsEnabled = true;
                btnDuplicateProfile.IsEnabled = true;
            }
            else
            {
                foreach (var item in ConfigurationList)
                {
                    item.Visibility = Visibility.Collapsed;
                }
                btnDeleteConfiguration.IsEnabled = false;
                btnRenameConfiguration.IsEnabled = false;
                btnDuplicateProfile.IsEnabled = false;
            }
        }

        /// <summary>
        /// Copies the selected profile with a new ID under the name "&lt;description&gt;_copy".
        /// </summary>
        private async void BtnDuplicateProfile_Click(object sender, RoutedEventArgs e)
        {
            var result = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Duplicate Configuration", $"Are you sure that you want to duplicate this configuration '{GlobalVariables.ProvisionListItems.ConfigurationProfile[lbConfiguration.SelectedIndex].Description}'?", MessageBoxButton.YesNo);
            if (result == true)
            {
                var guid = Guid.NewGuid();
                var bytes = guid.ToByteArray();
                var id = BitConverter.ToInt32(bytes, 0);
                // Panels are saved before original is read, so the copy includes edits not yet
                // written back.
                for (int i = 0; i < GlobalVariables.ProvisionListItems.ConfigurationProfile.Count; i++)
                {
                    GlobalVariables.ProvisionListItems.ConfigurationProfile[i] = ConfigurationList[i].SaveConfigurationSettings();
                }
                var original = GlobalVariables.ProvisionListItems.ConfigurationProfile[lbConfiguration.SelectedIndex];
                ConfigurationSettings config = new ConfigurationSettings(original);
                // Example: "Lobby" becomes "Lobby_copy". If a profile named "lobby_copy" in any
                // letter case already exists, the copy is refused with the uniqueness message and
                // no further name is tried.
                config.Description = string.Format("{0}_copy", original.Description);
                config.ConfigurationProfileID = id;
                if (GlobalVariables.ProvisionListItems.ConfigurationProfile.FirstOrDefault(x => x.Description.ToLower() == config.Description.ToLower()) == null)
                {
                    GlobalVariables.ProvisionListItems.ConfigurationProfile.Add(config);
                    LoadConfigurationProfiles();
                }
                else
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Duplicate Configuration", "The description must be unique.");
                }
            }
        }
    }
}
