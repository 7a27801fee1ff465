/*
 * Binds one GlobalSettings object to a WPF form: LoadGlobalSettings fills the controls from a
 * given settings object, and SaveGlobalSettings reads them back into the Settings instance and
 * returns it. Load first calls LoadModuleUI so that the module checkboxes exist before any of them
 * are checked, then calls several check handlers directly so dependent panels match the loaded
 * values. Checkboxes and feed text boxes created at run time are found later only by name ("chk" +
 * module code, "txtFeed" + number) through LogicalTreeHelper.FindLogicalNode, so creation and
 * lookup must use the same naming. Selection handlers keep the door-unlock, panel-index and
 * camera-feed sections enabled, visible and sized to the current choices.
 */
using static ObviFen.DnakeHeartbeat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyvoVel.Auto_Provisioning
{
    /// <summary>
    /// Interaction logic for GlobalSettingsUserControl.xaml
    /// </summary>
    public partial class GlobalSettingsUserControl : UserControl
    {


        /// <summary>
        /// Set true in the constructor and cleared by the first Loaded event; the Loaded body does
        /// nothing else, so this flag only records that the first load has passed.
        /// </summary>
        bool _firstLoad;
        /// <summary>
        /// Both LoadGlobalSettings and SaveGlobalSettings write into this instance, and Save
        /// returns it, so a caller holding the returned object shares it with the control;
        /// assigning a new one replaces what later saves fill.
        /// </summary>
        public GlobalSettings Settings {
            get {
                return _settings;
            }
            set {
                _settings = value;
            }
        }
        /// <summary>
        /// Starts with a default instance so selection handlers can write unlock flags and read
        /// DirectUnlock_PanelIndex before any settings are loaded.
        /// </summary>
        GlobalSettings _settings = new GlobalSettings();

        public GlobalSettingsUserControl()
        {
            InitializeComponent();
            _firstLoad = true;
            Loaded += GlobalSettingsUserControl_Loaded;

            // Panel mode choices come from the PanelType enum with their descriptions as text and
            // the enum value kept in Tag, which SaveGlobalSettings casts back.
            IEnumerable<IdNamePair<int, string>> panelModeList =
                Enum.GetValues(typeof(PanelType))
                .Cast<PanelType>()
                .Select(n => new IdNamePair<int, string>((int)n, Helper.GetEnumDescription(n)));
            foreach (var item in panelModeList)
            {
                // The PanelType whose integer value is 1 is never offered in this list.
                if (item.ID == 1) continue;
                cbPanelMode_DirectUnlock.Items.Add(new ComboBoxItem { Content = item.Name, Tag = (PanelType)item.ID });
            }
            // Picks the first listed mode, which is the lowest PanelType value other than 1.
            cbPanelMode_DirectUnlock.SelectedIndex = 0;

        }

        private void GlobalSettingsUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The branch is empty, so the only effect of this handler is clearing _firstLoad.
            if ((_firstLoad) && (LicenseManager.UsageMode == LicenseUsageMode.Runtime))
            {
            }
            _firstLoad = false;
        }

        /// <summary>
        /// Rebuilds the unlock-option combo and the module checkbox rows from scratch;
        /// LoadGlobalSettings calls it first, so earlier module checks are discarded on every load.
        /// </summary>
        public void LoadModuleUI()
        {
            cbUnlockOption.Items.Clear();
            IEnumerable<IdNamePair<int, string>> doorUnlockTypeList =
                Enum.GetValues(typeof(GlobalSettings.DoorUnlockOptions))
                .Cast<GlobalSettings.DoorUnlockOptions>()
                .Select(n => new IdNamePair<int, string>((int)n, Helper.GetEnumDescription(n)));
            foreach (var item in doorUnlockTypeList)
            {
                cbUnlockOption.Items.Add(new ComboBoxItem { Content = item.Name, Tag = (GlobalSettings.DoorUnlockOptions)item.ID });
            }
            // Defaults to the second DoorUnlockOptions value in Enum.GetValues order until a load
            // or the user picks another.
            cbUnlockOption.SelectedIndex = 1;

            // One row per ModuleList entry: Key is the label text, and Value forms the checkbox
            // name, the only way other methods locate it. Tag carries the whole pair for
            // LightingModuleChecked.
            spModules.Children.Clear();
            foreach (KeyValuePair<string, string> module in GlobalVariables.ProvisionListItems.GlobalSettings.ModuleList)
            {
                StackPanel sp = new StackPanel { Orientation = Orientation.Horizontal };
                Label lbl = new Label { Content = module.Key, Width = 175, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center };
                CheckBox chk = new CheckBox { Name = "chk" + module.Value, Tag = module, VerticalAlignment = VerticalAlignment.Center };
                // LC and LC_SC both get the same handler for Checked and Unchecked; it acts only
                // when LC changes.
                if ((module.Value.Equals("LC")) || (module.Value.Equals("LC_SC")))
                {
                    chk.Checked += LightingModuleChecked;
                    chk.Unchecked += LightingModuleChecked;
                }

                // LC_SC is drawn as an indented italic sub-option and starts disabled until LC is
                // checked.
                if (module.Value == "LC_SC")
                {
                    lbl.FontStyle = FontStyles.Italic;
                    sp.Margin = new Thickness(20, 0, 0, 0);
                    chk.Margin = new Thickness(0);
                    chk.IsEnabled = false;
                }
                else
                {
                    chk.Margin = new Thickness(20, 0, 0, 0);
                }
                sp.Children.Add(lbl);
                sp.Children.Add(chk);
                spModules.Children.Add(sp);
            }
        }

        /// <summary>
        /// Keeps LC_SC dependent on LC: checking LC enables LC_SC; unchecking LC disables and
        /// unchecks it. LC_SC is looked up by name, so if ModuleList has no LC_SC entry nothing
        /// happens.
        /// </summary>
        private void LightingModuleChecked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            if (chk.Tag is KeyValuePair<string, string>)
            {
                // Unboxes the Tag into a nullable pair; the is-check above already ensures it
                // holds a value.
                var obj = chk.Tag as KeyValuePair<string, string>?;
                if (obj != null && obj.HasValue)
                {
                    if (obj.Value.Value == "LC")
                    {
                        var lcScNode = LogicalTreeHelper.FindLogicalNode(
                                spModules,
                                "chkLC_SC");
                        if (lcScNode != null && lcScNode is CheckBox)
                        {
                            var lcScCheckBox = lcScNode as CheckBox;
                            if (chk.IsChecked.GetValueOrDefault())
                            {
                                lcScCheckBox.IsEnabled = true;
                            }
                            else
                            {
                                lcScCheckBox.IsEnabled = false;
                                lcScCheckBox.IsChecked = false;
                            }
                        }
                    }
                    else if (obj.Value.Value == "LC_SC")
                    {
                        //do nothing, just a place holder
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing for null input; otherwise rebuilds the module rows,
        /// fills every control and returns true. Description and DeploymentProfileID go straight
        /// into Settings because no control shows them.
        /// </summary>
        public bool LoadGlobalSettings(GlobalSettings globalSettings)
        {
            if (globalSettings == null) return false;

            LoadModuleUI();

            Settings.Description = globalSettings.Description;
            Settings.DeploymentProfileID = globalSettings.DeploymentProfileID;
            chkEnableDigiLuxPass.IsChecked = globalSettings.EnableDigiLuxPassThru;
            chkEnableDoorUnlock.IsChecked = globalSettings.EnableDoorUnlock;
            chkEnableCloudControl.IsChecked = globalSettings.CloudControl;
            chkEnableWiFi.IsChecked = globalSettings.WiFiEnabled;
            chkEnableConcierge.IsChecked = globalSettings.EnableConciergeFeatures;
            chkEnableWebPortal.IsChecked = globalSettings.EnableWebPortal;
            chkEnableFcuControl.IsChecked = globalSettings.EnableFcuControl;

            // Clears the three unlock flags so exactly one is set for a known DoorUnlockOption and
            // none for any other value.
            Settings.DirectUnlock = false;
            Settings.DoorMonitoring = false;
            Settings.QuickCall = false;

            switch (globalSettings.DoorUnlockOption)
            {
                case GlobalSettings.DoorUnlockOptions.DirectUnlock:
                    Settings.DirectUnlock = true;
                    break;
                case GlobalSettings.DoorUnlockOptions.DoorMonitoring:
                    Settings.DoorMonitoring = true;
                    break;
                case GlobalSettings.DoorUnlockOptions.QuickCall:
                    Settings.QuickCall = true;
                    break;
            }
            // Setting Text on the combo selects the item whose content equals the description, so
            // enum descriptions must be distinct for the right item to be chosen.
            cbUnlockOption.Text = Helper.GetEnumDescription(globalSettings.DoorUnlockOption);
            cbPanelMode_DirectUnlock.Text = Helper.GetEnumDescription(globalSettings.DirectUnlock_PanelMode);
            // Number of panel indexes: Multi gives 99, SingleUnitBuilding 9, any other mode 2. The
            // same table is in CbPanelMode_DirectUnlock_SelectionChanged and the two must stay in
            // step.
            int panelIndexCount = 2;
            // The index list is rebuilt here only for Direct Unlock; otherwise the list already in
            // the combo stays while the range check below still uses the count just computed.
            if (Settings.DirectUnlock)
            {
                switch (globalSettings.DirectUnlock_PanelMode)
                {
                    case PanelType.Multi:
                        panelIndexCount = 99;
                        break;
                    case PanelType.SingleUnitBuilding:
                        panelIndexCount = 9;
                        break;
                }
                cbPanelIndex_DirectUnlock.Items.Clear();
                for (int i = 1; i <= panelIndexCount; i++)
                {
                    cbPanelIndex_DirectUnlock.Items.Add(new ComboBoxItem { Content = i, Tag = i });
                }
            }
            // A stored index outside the range falls back to the first item: a stored 12 with
            // SingleUnitBuilding (9 slots) selects "1".
            if (globalSettings.DirectUnlock_PanelIndex <= panelIndexCount)
            {
                cbPanelIndex_DirectUnlock.Text = globalSettings.DirectUnlock_PanelIndex.ToString();
            }
            else
            {
                cbPanelIndex_DirectUnlock.SelectedIndex = 0;
            }
            txtSipConciergeAddress.Text = globalSettings.QuickCallAddress;
            chkEnableConciergeNTP.IsChecked = globalSettings.EnableNtpAsConcierge;
            txtNtpServer.Text = globalSettings.NTP;
            txtSiteId.Text = globalSettings.SiteID;
            txtCustomIcon.Text = globalSettings.CustomIcon;
            txtWebPortalAddress.Text = globalSettings.WebPortalAddress;

            // The handlers are called directly with null event args so the enable state of
            // dependent panels follows the loaded checkboxes even when setting IsChecked raised no
            // change event.
            chkEnableCloudControl_CheckedState(chkEnableCloudControl, null);
            chkEnableWiFi_CheckedState(chkEnableWiFi, null);
            // This runs after txtNtpServer was filled: if concierge features are off but
            // NTP-as-concierge was stored as on, the handler replaces the loaded NTP text with the
            // default pool and unchecks the option.
            chkEnableConcierge_CheckState(chkEnableConcierge, null);
            chkEnableWebPortal_CheckedState(chkEnableWebPortal, null);
            chkEnableFcuControl_CheckedState(chkEnableFcuControl, null);

            // An address that fails to parse leaves that IP control as it was before this load.
            IPAddress conciergeAddress;
            if (IPAddress.TryParse(globalSettings.ConciergeIP, out conciergeAddress))
            {
                var octets = conciergeAddress.GetAddressBytes();
                networkConciergeIp.IpAddress = conciergeAddress;
            }
            if (IPAddress.TryParse(globalSettings.FcuServerIP, out conciergeAddress))
            {
                var octets = conciergeAddress.GetAddressBytes();
                fcuServerIp.IpAddress = conciergeAddress;
            }
            if (IPAddress.TryParse(globalSettings.FcuControllerIP, out conciergeAddress))
            {
                var octets = conciergeAddress.GetAddressBytes();
                fcuControllerIp.IpAddress = conciergeAddress;
            }

            // Checks the stored modules by their code; codes with no matching row in ModuleList
            // are ignored, and checking LC enables LC_SC through LightingModuleChecked.
            foreach (KeyValuePair<string, string> kvp in globalSettings.Modules)
            {
                var chk = LogicalTreeHelper.FindLogicalNode(
                            spModules,
                            "chk" + kvp.Value);
                if (chk != null && chk is CheckBox)
                {
                    (chk as CheckBox).IsChecked = true;
                }
            }

            // Items 0 to 4, with 0 shown as "Disabled"; the item index equals the feed count held
            // in Tag.
            cbInCallCamera.Items.Clear();
            for (int i = 0; i <= 4; i++)
            {
                cbInCallCamera.Items.Add(
                    new ComboBoxItem
                    {
                        Content = (i == 0 ? "Disabled" : i.ToString()),
                        Tag = i
                    }
                );
            }
            cbInCallCamera.SelectedIndex = globalSettings.SecondaryCameraFeedsCount;
            // The selection above built the txtFeed1..txtFeedN boxes; each takes its stored feed.
            for (int i = 0; i < globalSettings.SecondaryCameraFeeds.Count; i++)
            {
                // Stored feeds beyond the selected count find no text box and are not shown.
                var feed = LogicalTreeHelper.FindLogicalNode(
                            spSecondaryCameraFeeds,
                            "txtFeed" + (i + 1).ToString());
                if (feed != null && feed is TextBox)
                {
                    (feed as TextBox).Text = globalSettings.SecondaryCameraFeeds[i];
                }
            }

            return true;
        }

        /// <summary>
        /// Requires every checkbox read here to be in a checked or unchecked state and each of the
        /// four combos to have a selected ComboBoxItem, since the values are read without null
        /// checks.
        /// </summary>
        public GlobalSettings SaveGlobalSettings()
        {
            Settings.EnableDoorUnlock = chkEnableDoorUnlock.IsChecked.Value;
            Settings.CloudControl = chkEnableCloudControl.IsChecked.Value;
            Settings.WiFiEnabled = chkEnableWiFi.IsChecked.Value;
            Settings.EnableConciergeFeatures = chkEnableConcierge.IsChecked.Value;
            Settings.EnableWebPortal = chkEnableWebPortal.IsChecked.Value;
            Settings.EnableFcuControl = chkEnableFcuControl.IsChecked.Value;
            Settings.EnableDigiLuxPassThru = chkEnableDigiLuxPass.IsChecked.Value;
            Settings.WebPortalAddress = txtWebPortalAddress.Text;
            Settings.QuickCallAddress = txtSipConciergeAddress.Text;
            Settings.NTP = txtNtpServer.Text;
            Settings.EnableNtpAsConcierge = chkEnableConciergeNTP.IsChecked.Value;
            Settings.SiteID = txtSiteId.Text;
            Settings.CustomIcon = txtCustomIcon.Text;
            Settings.DoorUnlockOption = (GlobalSettings.DoorUnlockOptions)(cbUnlockOption.SelectedItem as ComboBoxItem).Tag;
            Settings.DirectUnlock_PanelIndex = (int)(cbPanelIndex_DirectUnlock.SelectedItem as ComboBoxItem).Tag;
            Settings.DirectUnlock_PanelMode = (PanelType)(cbPanelMode_DirectUnlock.SelectedItem as ComboBoxItem).Tag;
            Settings.SecondaryCameraFeedsCount = (int)(cbInCallCamera.SelectedItem as ComboBoxItem).Tag;
            // Feeds are rebuilt in box order txtFeed1..txtFeedN; a box not found is skipped, so
            // the list can be shorter than SecondaryCameraFeedsCount.
            Settings.SecondaryCameraFeeds.Clear();
            for (int i = 0; i < Settings.SecondaryCameraFeedsCount; i++)
            {
                var control = LogicalTreeHelper.FindLogicalNode(
                            spSecondaryCameraFeeds,
                            "txtFeed" + (i + 1).ToString());
                if (control != null && control is TextBox)
                {
                    Settings.SecondaryCameraFeeds.Add((control as TextBox).Text);
                }
            }

            // Modules is rebuilt in ModuleList order from the checked rows, using each entry's Key
            // and Value.
            Settings.Modules.Clear();
            foreach (KeyValuePair<string, string> module in GlobalVariables.ProvisionListItems.GlobalSettings.ModuleList)
            {
                var chk = LogicalTreeHelper.FindLogicalNode(
                            spModules,
                            "chk" + module.Value);
                if (chk != null && chk is CheckBox)
                {
                    if ((chk as CheckBox).IsChecked.GetValueOrDefault())
                    {
                        Settings.Modules.Add(module.Key, module.Value);
                    }
                }
            }

            byte[] ipOctets = new byte[4];
            try { ipOctets = networkConciergeIp.IpAddress.GetAddressBytes(); } catch { }
            Settings.ConciergeIP = String.Join(".", ipOctets);

            ipOctets = new byte[4];
            try { ipOctets = fcuServerIp.IpAddress.GetAddressBytes(); } catch { }
            Settings.FcuServerIP = String.Join(".", ipOctets);

            ipOctets = new byte[4];
            try { ipOctets = fcuControllerIp.IpAddress.GetAddressBytes(); } catch { }
            Settings.FcuControllerIP = String.Join(".", ipOctets);

            return Settings;
        }

        /// <summary>
        /// Concierge features on enables the concierge panel and the NTP-as-concierge option.
        /// Turning them off disables the option and, if it was not already unchecked, resets the
        /// NTP server to the default pool and unchecks it.
        /// </summary>
        private void chkEnableConcierge_CheckState(object sender, RoutedEventArgs e)
        {
            spConcierge.IsEnabled = (sender as CheckBox).IsChecked.Value;
            chkEnableConciergeNTP.IsEnabled = (sender as CheckBox).IsChecked.Value;
            if (!chkEnableConciergeNTP.IsEnabled)
            {
                if (chkEnableConciergeNTP.IsChecked != (sender as CheckBox).IsChecked.Value)
                {
                    txtNtpServer.Text = "2.android.pool.ntp.org";
                    chkEnableConciergeNTP.IsChecked = (sender as CheckBox).IsChecked.Value;
                }
            }

        }

        /// <summary>
        /// When called with chkEnableCloudControl itself as sender, as LoadGlobalSettings does, the
        /// comparison is always equal and nothing changes; it copies state only from a different
        /// sender checkbox.
        /// </summary>
        private void chkEnableCloudControl_CheckedState(object sender, RoutedEventArgs e)
        {
            if (chkEnableCloudControl.IsChecked != (sender as CheckBox).IsChecked.Value)
            {
                chkEnableCloudControl.IsChecked = (sender as CheckBox).IsChecked.Value;
            }
        }

        private void chkEnableWiFi_CheckedState(object sender, RoutedEventArgs e)
        {
            if (chkEnableWiFi.IsChecked != (sender as CheckBox).IsChecked.Value)
            {
                chkEnableWiFi.IsChecked = (sender as CheckBox).IsChecked.Value;
            }
        }

        /// <summary>
        /// Setting Handled to true blocks the typed text, so input is rejected whenever
        /// Helper.IsTextAllowed returns true.
        /// </summary>
        private void txtSiteId_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = Helper.IsTextAllowed(sender as TextBox, e.Text);
        }

        /// <summary>
        /// Delete and Backspace always pass; Space is always blocked; any other key is blocked once
        /// the text is 15 characters long, so at length 15 a letter key is dropped but Backspace
        /// still works.
        /// </summary>
        private void txtSiteId_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Delete) ||
                (e.Key == Key.Back))
            {
                //do nothing...

            }
            else if ((e.Key == Key.Space) ||
                    (!((sender as TextBox).Text.Length < 15)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Checked: the NTP field is locked and filled with the concierge IP, rebuilt from its
        /// bytes and reparsed; if reading the address throws, the text is left as is. Unchecked:
        /// the field is unlocked and reset to the default pool, dropping any custom server.
        /// </summary>
        private void chkEnableConciergeNTP_CheckState(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked.Value)
            {
                spNtp.IsEnabled = false;
                try
                {
                    var octets = networkConciergeIp.IpAddress.GetAddressBytes();
                    var ipParse = String.Join(".", octets);
                    IPAddress ipAddr;
                    if (IPAddress.TryParse(ipParse, out ipAddr))
                    {
                        txtNtpServer.Text = ipAddr.ToString();
                    }
                }
                catch { }
            }
            else
            {
                spNtp.IsEnabled = true;
                txtNtpServer.Text = "2.android.pool.ntp.org";
            }

        }

        /// <summary>
        /// Re-runs the NTP handler so the locked NTP field follows edits to the concierge IP; while
        /// NTP-as-concierge is unchecked, each IP update resets the NTP text to the default pool.
        /// </summary>
        private void networkConciergeIp_IpAddressUpdated(object sender, VelraVia.IpAddressControl.IpAddressEventArgs e)
        {
            chkEnableConciergeNTP_CheckState(chkEnableConciergeNTP, null);
        }

        private void fcuServerIp_IpAddressUpdated(object sender, VelraVia.IpAddressControl.IpAddressEventArgs e)
        {
        }

        private void fcuControllerIp_IpAddressUpdated(object sender, VelraVia.IpAddressControl.IpAddressEventArgs e)
        {
        }

        /// <summary>
        /// When chkEnableDoorUnlock is the sender the comparison is always equal and nothing
        /// changes.
        /// </summary>
        private void chkEnableDoorUnlock_CheckedState(object sender, RoutedEventArgs e)
        {
            if (chkEnableDoorUnlock.IsChecked != (sender as CheckBox).IsChecked.Value)
            {
                chkEnableDoorUnlock.IsChecked = (sender as CheckBox).IsChecked.Value;
            }
        }

        /// <summary>
        /// Pass-through on: every module row is locked, DE and LC are checked and all others
        /// unchecked. Pass-through off: every module row is re-enabled and the checks are left as
        /// they were.
        /// </summary>
        private void chkEnableDigiLuxPass_CheckedState(object sender, RoutedEventArgs e)
        {
            if (chkEnableDigiLuxPass.IsChecked != (sender as CheckBox).IsChecked.Value)
            {
                chkEnableDigiLuxPass.IsChecked = (sender as CheckBox).IsChecked.Value;
            }

            if (chkEnableDigiLuxPass.IsChecked.GetValueOrDefault())
            {
                foreach (KeyValuePair<string, string> module in GlobalVariables.ProvisionListItems.GlobalSettings.ModuleList)
                {
                    var chk = LogicalTreeHelper.FindLogicalNode(
                            spModules,
                            "chk" + module.Value);
                    if (chk != null && chk is CheckBox)
                    {
                        (chk as CheckBox).IsEnabled = false;
                        // Checking LC here raises LightingModuleChecked, which enables LC_SC;
                        // whether LC_SC ends up disabled again depends on whether its row comes
                        // after LC in ModuleList.
                        switch (module.Value)
                        {
                            case "DE":
                            case "LC":
                                (chk as CheckBox).IsChecked = true;
                                break;
                            default:
                                (chk as CheckBox).IsChecked = false;
                                break;
                        }
                        (chk as CheckBox).IsEnabled = false;
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<string, string> module in GlobalVariables.ProvisionListItems.GlobalSettings.ModuleList)
                {
                    var chk = LogicalTreeHelper.FindLogicalNode(
                            spModules,
                            "chk" + module.Value);
                    if (chk != null && chk is CheckBox)
                    {
                        switch (module.Value)
                        {
                            case "LC_SC":
                                (chk as CheckBox).IsEnabled = true;
                                break;
                            default:
                                (chk as CheckBox).IsEnabled = true;
                                break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns early unless a ComboBoxItem with a DoorUnlockOptions Tag is selected. It then
        /// clears both sub-panels and all three flags and turns on only the ones for the chosen
        /// option.
        /// </summary>
        private void CbUnlockOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((cbUnlockOption.SelectedItem == null) ||
                (!(cbUnlockOption.SelectedItem is ComboBoxItem)) ||
                (cbUnlockOption.SelectedItem == null)) return;

            if (!((cbUnlockOption.SelectedItem as ComboBoxItem).Tag is GlobalSettings.DoorUnlockOptions))
                return;

            spConciergeAddress.IsEnabled = false;
            spDirectUnlock.IsEnabled = false;
            Settings.DirectUnlock = false;
            Settings.DoorMonitoring = false;
            Settings.QuickCall = false;

            switch ((GlobalSettings.DoorUnlockOptions)(cbUnlockOption.SelectedItem as ComboBoxItem).Tag)
            {
                case GlobalSettings.DoorUnlockOptions.DirectUnlock:
                    Settings.DirectUnlock = true;
                    spDirectUnlock.IsEnabled = true;
                    break;
                // Door Monitoring shows the direct-unlock panel but, unlike Direct Unlock, keeps
                // the panel-index row collapsed.
                case GlobalSettings.DoorUnlockOptions.DoorMonitoring:
                    Settings.DoorMonitoring = true;
                    spDirectUnlock.IsEnabled = true;
                    break;
                case GlobalSettings.DoorUnlockOptions.QuickCall:
                    Settings.QuickCall = true;
                    spConciergeAddress.IsEnabled = true;
                    break;
            }

            // Visibility follows the enabled state set above: choosing QuickCall shows only the
            // concierge address; an option not listed in the switch collapses every section.
            spConciergeAddress.Visibility = spConciergeAddress.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
            spDirectUnlock.Visibility =
                (Settings.DirectUnlock || Settings.DoorMonitoring) ?
                    Visibility.Visible : Visibility.Collapsed;
            spPanelIndex_DirectUnlock.Visibility =
                Settings.DirectUnlock ?
                    Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Returns early unless a ComboBoxItem with a PanelType Tag is selected, then rebuilds the
        /// panel-index list 1..N using the same counts as LoadGlobalSettings.
        /// </summary>
        private void CbPanelMode_DirectUnlock_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((cbPanelMode_DirectUnlock.SelectedItem == null) ||
                (!(cbPanelMode_DirectUnlock.SelectedItem is ComboBoxItem)) ||
                (cbPanelMode_DirectUnlock.SelectedItem == null)) return;

            if (!((cbPanelMode_DirectUnlock.SelectedItem as ComboBoxItem).Tag is PanelType))
                return;

            int panelIndexCount = 2;
            switch ((PanelType)(cbPanelMode_DirectUnlock.SelectedItem as ComboBoxItem).Tag)
            {
                case PanelType.Multi:
                    panelIndexCount = 99;
                    break;
                case PanelType.SingleUnitBuilding:
                    panelIndexCount = 9;
                    break;
            }

            cbPanelIndex_DirectUnlock.Items.Clear();
            for (int i = 1; i <= panelIndexCount; i++)
            {
                cbPanelIndex_DirectUnlock.Items.Add(new ComboBoxItem { Content = i, Tag = i });
            }
            // Reselects the index held in Settings, which is only updated by SaveGlobalSettings,
            // so changing mode returns to the last saved index or to 1 if that index is beyond the
            // new count.
            if (Settings.DirectUnlock_PanelIndex <= panelIndexCount)
            {
                cbPanelIndex_DirectUnlock.Text = Settings.DirectUnlock_PanelIndex.ToString();
            }
            else
            {
                cbPanelIndex_DirectUnlock.SelectedIndex = 0;
            }

        }

        /// <summary>
        /// The web portal fields are editable only while their checkbox is checked.
        /// </summary>
        private void chkEnableWebPortal_CheckedState(object sender, RoutedEventArgs e)
        {
            spWebPortal.IsEnabled = (sender as CheckBox).IsChecked.Value;
        }

        /// <summary>
        /// The FCU fields are editable only while their checkbox is checked.
        /// </summary>
        private void chkEnableFcuControl_CheckedState(object sender, RoutedEventArgs e)
        {
            spFcuControl.IsEnabled = (sender as CheckBox).IsChecked.Value;
        }

        /// <summary>
        /// Returns early unless the selected item's Tag is an int feed count; the feed section is
        /// hidden for 0.
        /// </summary>
        private void cbInCallCamera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((cbInCallCamera.SelectedItem == null) ||
                (!(cbInCallCamera.SelectedItem is ComboBoxItem)) ||
                (cbInCallCamera.SelectedItem == null)) return;

            if (!((cbInCallCamera.SelectedItem as ComboBoxItem).Tag is int))
                return;

            int totalFeeds = (int)(cbInCallCamera.SelectedItem as ComboBoxItem).Tag;
            spSecondaryCameraFeeds.Visibility = totalFeeds > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Adds or removes rows at the end until there is one per feed, so the existing boxes
            // keep their text. Going from 1 to 3 adds txtFeed2 and txtFeed3; going from 3 to 1
            // removes rows 3 and 2.
            while (spSecondaryCameraFeeds.Children.Count != totalFeeds)
            {
                if (spSecondaryCameraFeeds.Children.Count < totalFeeds)
                {
                    StackPanel sp = new StackPanel
                    {
                        Margin = new Thickness(5),
                        Orientation = Orientation.Horizontal
                    };
                    TextBox tb = new TextBox()
                    {
                        Width = 300,
                        Padding = new Thickness(5, 0, 0, 0),
                        Height = 26,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Name = "txtFeed" + (spSecondaryCameraFeeds.Children.Count + 1).ToString()
                    };
                    sp.Children.Add(new TextBlock()
                    {
                        Text = "Feed " + (spSecondaryCameraFeeds.Children.Count + 1).ToString(),
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(5, 5, 20, 5)
                    });
                    sp.Children.Add(tb);
                    spSecondaryCameraFeeds.Children.Add(sp);
                }
                else
                {
                    spSecondaryCameraFeeds.Children.RemoveAt(spSecondaryCameraFeeds.Children.Count - 1);
                }
            }
        }
    }
}
