/*
 * Shows the smart screens found by a UDP network scan as a tree in a slide-out dock beside the
 * device-list grid. It also colours each entry by comparing the device's reported settings with
 * the provision list's screen settings. BeginSearch sends the request through
 * AutoSetupWindow.Current.searchDevices, waits out the scan window, then calls LoadDockedSearch to
 * rebuild the tree. While building, LoadDockedSearch also writes MACs and DHCP-assigned addresses
 * back into matching list entries. Import merges the discovered screens into
 * GlobalVariables.ProvisionListItems, and "Clear Provision ID" sends a command and then rescans.
 * Outside design time, AutoSetupWindow.Current and its searchDevices must already exist when this
 * control is constructed.
 */
using static ObviFen.DnakeHeartbeat;
using CyvoVel.Auto_Provisioning;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace CyvoVel
{
    /// <summary>
    /// Interaction logic for SmartScreenView.xaml
    /// </summary>
    public partial class SmartScreenView : UserControl
    {
        /// <summary>
        /// Points at the most recently constructed instance, so other code can reach the view
        /// without holding a reference.
        /// </summary>
        public static SmartScreenView Current;

        /// <summary>
        /// True when the control is hosted by the designer; it guards every path that touches
        /// AutoSetupWindow.Current, which is not available there.
        /// </summary>
        public bool DesignTime
        {
            get
            {
                return (LicenseManager.UsageMode == LicenseUsageMode.Designtime);
            }
        }
        /// <summary>
        /// Starts true to match the expanded dock; the expander button flips it after starting the
        /// slide to 46 or 270.
        /// </summary>
        bool isDockExpanded = true;

        public SmartScreenView()
        {
            Current = this;
            InitializeComponent();

            Loaded += SmartScreenView_Loaded;

            // Both checkboxes start cleared from code regardless of their markup state; this runs
            // after InitializeComponent, so the named elements exist.
            chkAdvanced.IsChecked = false;
            chkElevator.IsChecked = false;

            LoadEventHandlers();
        }

        void LoadEventHandlers()
        {
            if (!DesignTime)
                AutoSetupWindow.Current.searchDevices.BroadcastDeviceReceived += SearchDevices_BroadcastDeviceReceived;
        }

        /// <summary>
        /// Fills the tree from whatever discovery results already exist, without waiting for a new
        /// scan.
        /// </summary>
        private void SmartScreenView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!DesignTime)
                LoadDockedSearch();
        }

        #region Device View

        /// <summary>
        /// A null IsChecked (indeterminate) leaves the columns unchanged, and the ?. skips the call
        /// while deviceListControl is still null. The SIP and elevator handlers below follow the
        /// same pattern.
        /// </summary>
        private void chkNetwork_CheckedState(object sender, RoutedEventArgs e)
        {
            var isChecked = (sender as CheckBox).IsChecked;
            if (isChecked.HasValue)
            {
                var visibility = isChecked.Value == true ? Visibility.Visible : Visibility.Collapsed;
                deviceListControl?.NetworkColumnsVisibility(visibility);
            }
        }

        private void chkSip_CheckedState(object sender, RoutedEventArgs e)
        {
            var isChecked = (sender as CheckBox).IsChecked;
            if (isChecked.HasValue)
            {
                var visibility = isChecked.Value == true ? Visibility.Visible : Visibility.Collapsed;
                deviceListControl?.SipColumnsVisibility(visibility);
            }
        }

        private void chkElevator_CheckedState(object sender, RoutedEventArgs e)
        {
            var isChecked = (sender as CheckBox).IsChecked;
            if (isChecked.HasValue)
            {
                var visibility = isChecked.Value == true ? Visibility.Visible : Visibility.Collapsed;
                deviceListControl?.ElevatorColumnsVisibility(visibility);
            }
        }

        /// <summary>
        /// Passes null rather than a device, so the grid gets a row with no discovered device
        /// behind it.
        /// </summary>
        private void btnAddRow_Click(object sender, RoutedEventArgs e)
        {
            deviceListControl.AddRow(null);
        }

        /// <summary>
        /// Forwards to the device list so other code can toggle the column through this view.
        /// </summary>
        public void DeploymentColumnVisibility(Visibility visibility)
        {
            deviceListControl.DeploymentColumnVisibility(visibility);
        }

        public void ConfigurationColumnVisibility(Visibility visibility)
        {
            deviceListControl.ConfigurationColumnVisibility(visibility);
        }

        /// <summary>
        /// Calls AutoSortView with true; the import path calls the grid's AutoSortView with false.
        /// </summary>
        private void btnRefreshView_Click(object sender, RoutedEventArgs e)
        {
            deviceListControl.AutoSortView(true);
        }

        #endregion

        #region Device Search

        /// <summary>
        /// The arrow shows the direction the next click will move the dock: collapsed to 46 or
        /// expanded to 270.
        /// </summary>
        private void btnDockExpander_Click(object sender, RoutedEventArgs e)
        {
            if (isDockExpanded)
            {
                btnDockExpander.Content = "▶";
                AnimateDockSlide(46);
                isDockExpanded = false;
            }
            else
            {
                btnDockExpander.Content = "◀";
                AnimateDockSlide(270);
                isDockExpanded = true;
            }
        }

        /// <summary>
        /// Starts from the current Width, so a click mid-slide reverses smoothly from where the
        /// dock is. BeginAnimation replaces any running Width animation, and the final value holds
        /// after 750 ms.
        /// </summary>
        void AnimateDockSlide(int size)
        {

            DoubleAnimation gridAnimation = new DoubleAnimation();
            gridAnimation.EasingFunction = new CircleEase();
            gridAnimation.From = gridDocked.Width;
            gridAnimation.To = size;
            gridAnimation.Duration = TimeSpan.FromMilliseconds(750);
            gridDocked.BeginAnimation(FrameworkElement.WidthProperty, gridAnimation);
        }

        public async void btnFindDevices_Click(object sender, RoutedEventArgs e)
        {
            await BeginSearch();
        }

        /// <summary>
        /// Spans the whole scan on one timeline. With the default 10000, the UDP request listens
        /// for 10 s and the progress bar fills over 10.5 s. The method waits 11 s, so the bar has
        /// completed before the tree is rebuilt and the loading overlay hidden.
        /// </summary>
        public async Task BeginSearch(int milliseconds = 10000)
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = 0;
            animation.To = 100;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds+500));
            animation.Completed += Animation_Completed;
            searchProgress.BeginAnimation(ProgressBar.ValueProperty, animation);

            AutoSetupWindow.Current.ShowLoading("Scanning network...");
            // Clears the tree so entries from the previous scan are not shown while the new one
            // runs.
            tvDevices.Items.Clear();

            Cursor = Cursors.Wait;
            // Stays disabled until the wait below ends, so a second scan cannot overlap this one.
            btnFindDevices.IsEnabled = false;

            // LoadDockedSearch later reads searchDevices.DeviceDiscovery to build the tree from
            // this scan.
            AutoSetupWindow.Current.searchDevices.SendUdpRequest(TimeSpan.FromMilliseconds(milliseconds), SoltedexDiscoveryPort, SoltedexDiscoveryCommand, true);

            await Task.Delay(milliseconds + 1000);

            btnFindDevices.IsEnabled = true;
            Cursor = Cursors.Arrow;
            LoadDockedSearch();
            AutoSetupWindow.Current.HideLoading();
        }

        /// <summary>
        /// Runs when the fill reaches 100 and replaces it with a 1 s eased run back to 0, leaving
        /// the bar empty for the next scan.
        /// </summary>
        private void Animation_Completed(object sender, EventArgs e)
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = 100;
            animation.To = 0;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
            animation.EasingFunction = new CircleEase();
            searchProgress.BeginAnimation(ProgressBar.ValueProperty, animation);
        }

        private void SearchDevices_BroadcastDeviceReceived(object sender, BroadcastDeviceReceivedEventArgs e)
        {
            
            Dispatcher.Invoke(() =>
            {
                
            });
        }

        /// <summary>
        /// Starts a drag only while the left button is held, packing the item's Device under the
        /// "Object" format. DoDragDrop returns only after the drop ends, so the rebuild that
        /// follows shows any status change the drop caused.
        /// </summary>
        void Tvi_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var device = (sender as TreeViewItem).Tag;
                var dataObject = new DataObject();
                dataObject.SetData("Object", device);
                DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move | DragDropEffects.Copy);

                LoadDockedSearch();
                
            }
        }

        /// <summary>
        /// Rebuilds so the hide-provisioned filter applies immediately in both directions.
        /// </summary>
        private void chkHideProvisionedDevices_CheckState(object sender, RoutedEventArgs e)
        {
            LoadDockedSearch(true);
        }

        /// <summary>
        /// Rebuilds the tree from scratch on each call. Devices are ordered by ProvisionID, then
        /// ID, then MAC, and entries without a ProvisionID come first. Import is enabled only if at
        /// least one smart screen is found. A null discovery list returns early and skips the
        /// duplicate highlighting.
        /// </summary>
        public void LoadDockedSearch(bool checkHighlighted = true)
        {
            tvDevices.Items.Clear();
            btnImportDevices.IsEnabled = false;

            if (AutoSetupWindow.Current.searchDevices.DeviceDiscovery is null) return;

            foreach (var d in AutoSetupWindow.Current.searchDevices.DeviceDiscovery.OrderBy(x => x.ProvisionID).ThenBy(x => x.ID).ThenBy(x => x.MAC))
            {
                if (d.Type == DeviceType.SmartScreen)
                {
                    btnImportDevices.IsEnabled = true;

                    // Becomes true when a provision-list entry has this device's MAC; the hide
                    // filter uses it.
                    bool matchFound = false;

                    var stack = new StackPanel();
                    stack.Orientation = Orientation.Horizontal;

                    // The dot starts as the grey-outlined white "Not Provision" state; only the
                    // branches below recolour it.
                    var titleIcon = new Ellipse();
                    titleIcon.Width = 12;
                    titleIcon.Height = 12;
                    titleIcon.Stroke = new SolidColorBrush(Colors.Gray);
                    titleIcon.ToolTip = "Not Provision";
                    titleIcon.Fill = new SolidColorBrush(Colors.White);

                    var titleIconText = new Label();
                    // Shows the MAC until the device carries a provision ID, which is shown in
                    // upper case.
                    titleIconText.Content = string.IsNullOrEmpty(d.ProvisionID) ? d.MAC : d.ProvisionID.ToUpper();
                    
                    stack.Children.Add(titleIcon);
                    stack.Children.Add(titleIconText);

                    TreeViewItem item = new TreeViewItem();
                    item.Header = stack;
                    item.Tag = d;

                    // The menu's Tag carries the device so ClearProvision_MenuItem_Click can reach
                    // it through the MenuItem's Parent.
                    item.ContextMenu = new ContextMenu();
                    item.ContextMenu.Tag = d;

                    MenuItem clearProvision_MenuItem = new MenuItem();
                    clearProvision_MenuItem.Header = "Clear Provision ID";
                    clearProvision_MenuItem.Click += new RoutedEventHandler(ClearProvision_MenuItem_Click);

                    item.ContextMenu.Items.Add(clearProvision_MenuItem);

                    TreeViewItem SiteItem = new TreeViewItem();
                    SiteItem.Header = "Intercom";
                    SiteItem.Tag = d;

                    SiteItem.Items.Add($"Site: {d.Site}");
                    SiteItem.Items.Add($"Building: {d.Building}");
                    SiteItem.Items.Add($"Floor: {d.Floor}");
                    SiteItem.Items.Add($"Room: {d.Room}");

                    TreeViewItem NetworkItem = new TreeViewItem();
                    NetworkItem.Header = "Network";
                    NetworkItem.Tag = d;

                    NetworkItem.Items.Add($"DCHP: {(d.DHCP ? "Enabled" : "Disabled")}");
                    NetworkItem.Items.Add($"IP: {d.IP.ToString()}");
                    NetworkItem.Items.Add(new Label { Content = $"Mask: {d.Mask.ToString()}", Foreground = new SolidColorBrush(d.DHCP ? Colors.Gray : Colors.Black), Margin = new Thickness(0), Padding = new Thickness(0) });
                    NetworkItem.Items.Add(new Label { Content = $"Gateway: {d.Gateway.ToString()}", Foreground = new SolidColorBrush(d.DHCP ? Colors.Gray : Colors.Black), Margin = new Thickness(0), Padding = new Thickness(0) });
                    NetworkItem.Items.Add(new Label { Content = $"DNS: {d.DNS.ToString()}", Foreground = new SolidColorBrush(d.DHCP ? Colors.Gray : Colors.Black), Margin = new Thickness(0), Padding = new Thickness(0) });

                    
                    item.Items.Add($"MAC: {d.MAC.ToString()}");
                    item.Items.Add($"Model: {d.Model.ToString()}");
                    item.Items.Add(SiteItem);
                    item.Items.Add(NetworkItem);

                    // Stays NotProvisioned unless the MAC-matched, Provisioned branch below
                    // assigns another state.
                    ProvisionState provisionState = ObviFen.DnakeHeartbeat.ProvisionState.NotProvisioned;

                    // The device ID is upper-cased but the list ID is compared as stored, so a
                    // list ID matches only if it is upper case. Empty list IDs are excluded, so a
                    // device without an ID never claims a blank entry. A match copies the MAC in,
                    // so the MAC lookup below finds that entry.
                    var screenItem = GlobalVariables.ProvisionListItems.ScreenSettings.FirstOrDefault(x => x.ProvisionID == d.ProvisionID?.ToUpper() && !string.IsNullOrEmpty(x.ProvisionID));
                    if (screenItem != null)
                    {
                        screenItem.Network.MAC = d.MAC;
                    }

                    var staleDevice = GlobalVariables.ProvisionListItems.ScreenSettings.FirstOrDefault(x => x.Network.MAC == d.MAC);
                    
                    if (staleDevice != null)
                    {
                        matchFound = true;
                        var dItem = GlobalVariables.ProvisionListItems.ScreenSettings.FirstOrDefault(x => x.Network.MAC == d.MAC);
                        // Reported states other than NotProvisioned and Provisioned keep the
                        // default state and leave the dot unchanged.
                        switch (d.ProvisionState)
                        {
                            case ObviFen.DnakeHeartbeat.ProvisionState.NotProvisioned:
                                provisionState = ObviFen.DnakeHeartbeat.ProvisionState.NotProvisioned; break;
                            case ObviFen.DnakeHeartbeat.ProvisionState.Provisioned:
                                // Any mismatch in site, building, floor, room, device number, sync
                                // code or DHCP flag counts as modified. Example: the list says
                                // floor 3 and the device reports 4, so the dot turns orange-red.
                                if (dItem.Intercom.Site == d.Site && dItem.Intercom.Building == d.Building && dItem.Intercom.Floor == d.Floor && dItem.Intercom.Room == d.Room && dItem.Intercom.DeviceNumber == (DeviceNumber)d?.DeviceIndex && dItem.Intercom.SyncCode == d.SyncCode && dItem.Network.DHCP_Enabled == d.DHCP)
                                {
                                    // Addresses are compared only for static entries; for DHCP
                                    // entries the list adopts the device's addresses below
                                    // instead.
                                    if (!dItem.Network.DHCP_Enabled && (dItem.Network.IP != d.IP.ToString() || dItem.Network.Mask != d.Mask.ToString() || dItem.Network.Gateway != d.Gateway.ToString() || dItem.Network.DNS != d.DNS.ToString()))
                                    {
                                        titleIcon.Fill = new SolidColorBrush(Colors.OrangeRed);
                                        titleIcon.Stroke = null;
                                        titleIcon.ToolTip = "Provisioned - Settings Modified";
                                        provisionState = ObviFen.DnakeHeartbeat.ProvisionState.ProvisionedWithChanges;
                                    }
                                    else
                                    {
                                        titleIcon.Fill = new SolidColorBrush(Colors.LightGreen);
                                        titleIcon.Stroke = null;
                                        titleIcon.ToolTip = "Provisioned";
                                        provisionState = ObviFen.DnakeHeartbeat.ProvisionState.Provisioned;
                                    }
                                }
                                else
                                {

                                    titleIcon.Fill = new SolidColorBrush(Colors.OrangeRed);
                                    titleIcon.Stroke = null;
                                    titleIcon.ToolTip = "Provisioned - Settings Modified";
                                    provisionState = ObviFen.DnakeHeartbeat.ProvisionState.ProvisionedWithChanges;
                                }
                                // Copies the addresses a DHCP device currently reports into its
                                // list entry, so the grid shows what the server assigned.
                                if (dItem != null && dItem.Network.DHCP_Enabled)
                                {
                                    dItem.Network.IP = d.IP.ToString();
                                    dItem.Network.Mask = d.Mask.ToString();
                                    dItem.Network.Gateway = d.Gateway.ToString();
                                    dItem.Network.DNS = d.DNS.ToString();
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // A device that reports itself provisioned but has no list entry by MAC
                        // gets a sky-blue dot.
                        if (d.ProvisionState == ProvisionState.Provisioned)
                        {
                            titleIcon.Fill = new SolidColorBrush(Colors.LightSkyBlue);
                            titleIcon.Stroke = null;
                            titleIcon.ToolTip = "Provisioned - Not in List";
                        }

                    }

                    item.MouseMove += Tvi_MouseMove;
                    // With the hide checkbox cleared, every screen is listed. With it checked,
                    // only devices that have a MAC match and end as Provisioned (green) are
                    // hidden. A matched device with changes, or an unmatched one, still appears.
                    if (!(chkHideProvisionedDevices.IsChecked.GetValueOrDefault() && matchFound) || provisionState != ObviFen.DnakeHeartbeat.ProvisionState.Provisioned)
                    {
                        tvDevices.Items.Add(item);
                    }
                }
            }

            // Runs after the list entries have been updated with MACs and addresses above, so the
            // duplicate check sees current values.
            if(checkHighlighted)
                deviceListControl.HighlightDuplicate();
        }

        /// <summary>
        /// The nested checks accept only a MenuItem inside a ContextMenu whose Tag is a Device.
        /// After a Yes, it sends the clear command for the device's MAC and waits 5 s for the
        /// device. It then runs a 5 s scan so the tree shows the cleared ID.
        /// </summary>
        private async void ClearProvision_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
                if ((sender as MenuItem).Parent is ContextMenu)
                    if (((sender as MenuItem).Parent as ContextMenu).Tag is Device)
                    {
                        Device device = ((sender as MenuItem).Parent as ContextMenu).Tag as Device;

                        var response = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Clear Provision ID", $"Are you sure that you would like to remove to Provision ID '{device.ProvisionID}' associated with this device?", MessageBoxButton.YesNo);
                        if (response == true)
                        {
                            var xml = AutoSetupWindow.Current.BuildScreenClearProvisionID(device.MAC);

                            AutoSetupWindow.Current.ShowLoading("Preparing device...");
                            AutoSetupWindow.Current.UpdateLoading($"Sending provision to {device.MAC}");
                            // The whole XML string is lower-cased before it is sent to the
                            // discovery port.
                            new ObviFen.DnakeHeartbeat().SendUdpRequest(TimeSpan.FromMilliseconds(100), SoltedexDiscoveryPort, xml.ToString().ToLower(), true);
                            await Task.Delay(100);
                            AutoSetupWindow.Current.UpdateLoading("Waiting for devices...");
                            await Task.Delay(5000);
                            AutoSetupWindow.Current.UpdateLoading("Scanning network...");
                            // BeginSearch shows and hides its own overlay, so the final
                            // HideLoading follows its end.
                            await AutoSetupWindow.Current.screenViewControl.BeginSearch(5000);
                            AutoSetupWindow.Current.HideLoading();
                        }
                    }
        }

        #region Context Menu

        /// <summary>
        /// Moves one step from a clicked element toward its Device. A TreeViewItem tagged with a
        /// Device yields the Device, a Label or StackPanel yields its parent, and anything else
        /// yields null. A header label reaches the device in three steps: Label, StackPanel,
        /// TreeViewItem.
        /// </summary>
        object FindElement(object e)
        {
            if (e == null) return e;

            if (e is TreeViewItem)
            {
                if ((e as TreeViewItem).Tag is Device)
                {
                    return (e as TreeViewItem).Tag;
                }
            }
            else if (e is Label)
            {
                return (e as Label).Parent;
            }
            else if (e is StackPanel)
            {
                return (e as StackPanel).Parent;
            }

            return null;
        }

        /// <summary>
        /// The menu opens only when the event comes through the TreeView, a Device is found from
        /// the click source, it has a provision ID, and its firmware parses to at least 2.0.2. For
        /// example, firmware "2.0.1" or an empty provision ID leaves Handled set, which suppresses
        /// the menu.
        /// </summary>
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (sender is TreeView)
            {
                var item = e.Source;

                // Climbs with FindElement until a Device is reached; a null step ends the search
                // with no device.
                while (!(item is Device))
                {
                    item = FindElement(item);
                    if (item == null) break;
                }

                if (item != null && item is Device)
                {
                    Device d = item as Device;
                    var deviceVersion = VelraVia.Helpers.ParseVersion(d.Firmware);
                    if (!string.IsNullOrEmpty(d.ProvisionID) && deviceVersion != null)
                    {
                        // Returning here leaves Handled false, which lets the menu open.
                        if (deviceVersion >= new Version("2.0.2")) return;
                    }
                }
            }

            e.Handled = true;

        }

        private void ContextMenu_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {

        }

        #endregion        

        /// <summary>
        /// Shows the bulk panel and resets it with the deployment and room-configuration checkbox
        /// states and the list's current profiles.
        /// </summary>
        private void btnBulkAddRow_Click(object sender, RoutedEventArgs e)
        {
            AutoSetupWindow.Current.bulkGrid.Visibility = Visibility.Visible;
            AutoSetupWindow.Current.bulkScreenAdd.Reset(AutoSetupWindow.Current.chkEnableDeploymentProfiles.IsChecked, GlobalVariables.ProvisionListItems.DeploymentProfile, AutoSetupWindow.Current.chkEnableRoomConfiguration.IsChecked, GlobalVariables.ProvisionListItems.ConfigurationProfile);
        }

        /// <summary>
        /// After a Yes, runs a full 10 s scan and pauses another 2 s under the merge message. Each
        /// discovered smart screen then overwrites the list entry with the same MAC or is appended
        /// as a new one.
        /// </summary>
        private async void btnImportDevices_Click(object sender, RoutedEventArgs e)
        {
            
            var response = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Merge Settings from Site", $"Selecting this option will merge settings and devices in the provision list with devices found on the current network. Devices and settings that are already in the provision list may be lost.\rAre you sure you would like to continue?", MessageBoxButton.YesNo);
            if(response == true)
            {
                await BeginSearch();

                AutoSetupWindow.Current.ShowLoading("Merging with provision list...");
                await Task.Delay(2000);

                foreach (Device d in AutoSetupWindow.Current.searchDevices.DeviceDiscovery)
                {
                    if (d.Type == DeviceType.SmartScreen)
                    {
                        var device = GlobalVariables.ProvisionListItems.ScreenSettings.FirstOrDefault(x => x.Network.MAC == d.MAC);

                        if (device != null)
                        {
                            // New settings objects replace the old ones entirely. Any field not
                            // set here goes back to its default, and a value the device does not
                            // report takes the settings' own default (sync code 0).
                            device.Intercom = new ScreenIntercomSettings { Site = d.Site ?? 1, Building = d.Building ?? 0, Floor = d.Floor ?? 0, Room = d.Room ?? 0, SyncCode = d.SyncCode ?? 0, DeviceNumber = (DeviceNumber)(d.DeviceIndex ?? 0) };
                            device.Network = new NetworkSettings { DHCP_Enabled = d.DHCP, IP = d.IP.ToString(), Gateway = d.Gateway.ToString(), Mask = d.Mask.ToString(), DNS = d.DNS.ToString(), MAC = d.MAC };
                            // Copied even when the device reports none, replacing any ID the list
                            // entry held.
                            device.ProvisionID = d.ProvisionID;
                        }
                        else
                        {
                            // Only Intercom, Network and ProvisionID are set; the entry's other
                            // settings keep their defaults.
                            GlobalVariables.ProvisionListItems.ScreenSettings.Add(new ScreenLocalSettings
                            {
                                Intercom = new ScreenIntercomSettings { Site = d.Site ?? 1, Building = d.Building ?? 0, Floor = d.Floor ?? 0, Room = d.Room ?? 0, SyncCode = d.SyncCode ?? 0, DeviceNumber = (DeviceNumber)(d.DeviceIndex ?? 0) },
                                Network = new NetworkSettings { DHCP_Enabled = d.DHCP, IP = d.IP.ToString(), Gateway = d.Gateway.ToString(), Mask = d.Mask.ToString(), DNS = d.DNS.ToString(), MAC = d.MAC },
                                ProvisionID = d.ProvisionID
                            });
                        }
                    }
                }

                // The tree is rebuilt after the grid, so its dots compare against the merged
                // entries and duplicates are highlighted again.
                ScreenDataGrid.Current.RefreshDataGrid();
                ScreenDataGrid.Current.AutoSortView(false);
                LoadDockedSearch();
                AutoSetupWindow.Current.HideLoading();
            }
            
        }

        /// <summary>
        /// Device, Intercom and Network nodes are TreeViewItems tagged with the Device, so
        /// selecting one scrolls the grid to the list entry with that MAC. Text and label rows are
        /// not TreeViewItem values, so selecting them does nothing.
        /// </summary>
        private async void TvDevices_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is TreeViewItem)
            {
                var item = e.NewValue as TreeViewItem;
                var device = item.Tag as Device;

                var listItem = GlobalVariables.ProvisionListItems.ScreenSettings.FirstOrDefault(x => x.Network.MAC == device.MAC);
                if (listItem != null)
                {
                    await deviceListControl.GotoItem(listItem);
                }
            }
        }

        #endregion
    }
}
