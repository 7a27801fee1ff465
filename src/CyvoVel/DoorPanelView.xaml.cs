/*
 * Hosts the door-panel page: a grid of provisioned door settings plus a collapsible docked tree of
 * entry panels found by a UDP network search. BeginSearch sends the broadcast through the shared
 * AutoSetupWindow.Current.searchDevices, waits past its timeout, then LoadDockedSearch rebuilds
 * the tree from the discovery results. Each tree entry is coloured by comparing the device's
 * reported settings with its MAC-matched entry in GlobalVariables.ProvisionListItems.DoorSettings.
 * Tree entries can be dragged onto the grid, and the import button merges every discovered panel
 * into that same shared list. AutoSetupWindow.Current must already exist when this control is
 * built outside the designer.
 */
using static ObviFen.DnakeHeartbeat;
using CyvoVel.Auto_Provisioning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Threading.Tasks;

namespace CyvoVel
{
    public partial class DoorPanelView : UserControl
    {
        public DoorPanelView()
        {
            // Assigned before InitializeComponent, so the static reference is already set while
            // the XAML is being loaded.
            Current = this;
            InitializeComponent();

            this.Loaded += DoorPanelView_Loaded;

            // Starts with the advanced checkbox cleared, whatever the XAML sets.
            chkAdvanced.IsChecked = false;

            LoadEventHandlers();
        }

        /// <summary>
        /// Holds the most recently constructed instance; other code reaches the page through this
        /// static rather than through a passed reference.
        /// </summary>
        public static DoorPanelView Current;

        /// <summary>
        /// Tracks the dock state for the toggle button; true matches the expanded width of 270 used
        /// by the slide animation.
        /// </summary>
        private bool isDockExpanded = true;

        private void LoadEventHandlers()
        {
            // The designer has no AutoSetupWindow, so the subscription to discovery broadcasts is
            // skipped there.
            if (!DesignTime)
                AutoSetupWindow.Current.searchDevices.BroadcastDeviceReceived += SearchDevices_BroadcastDeviceReceived;
        }

        private void DoorPanelView_Loaded(object sender, RoutedEventArgs e)
        {
           
               // The tree is filled on Loaded rather than in the constructor so that the named
               // controls and the checkbox states are ready.
               if (!DesignTime)
                LoadDockedSearch();
        }

        public bool DesignTime => System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime;

        private void chkNetwork_CheckedState(object sender, RoutedEventArgs e)
        {
            bool? isChecked = (sender as CheckBox).IsChecked;
            // An indeterminate (null) check state leaves the network columns as they are; only
            // true or false changes them.
            if (isChecked.HasValue)
            {
                var networkColumnVisibility = isChecked.GetValueOrDefault() ? Visibility.Visible : Visibility.Collapsed;
                deviceListControl?.NetworkColumnsVisibility(networkColumnVisibility);
            }
        }

        private void chkSip_CheckedState(object sender, RoutedEventArgs e)
        {
            bool? isChecked = (sender as CheckBox).IsChecked;
            // Same rule as the network checkbox: a null state changes nothing.
            if (isChecked.HasValue)
            {
                var sipColumnVisibility = isChecked.GetValueOrDefault() ? Visibility.Visible : Visibility.Collapsed;
                deviceListControl?.SipColumnsVisibility(sipColumnVisibility);
            }
        }

        private void btnAddRow_Click(object sender, RoutedEventArgs e)
        {
            // Appends an empty DoorLocalSettings row for manual entry.
            deviceListControl.AddRow(new DoorLocalSettings());
        }

        public void DeploymentColumnVisibility(Visibility visibility)
        {
            deviceListControl.DeploymentColumnVisibility(visibility);
        }
        #region Docked Expander
        private void btnRefreshView_Click(object sender, RoutedEventArgs e)
        {
            deviceListControl.AutoSortView(true);
        }

        private void btnDockExpander_Click(object sender, RoutedEventArgs e)
        {
            // Collapsing slides the dock down to 46 wide and shows a right arrow; expanding slides
            // it back to 270 with a left arrow.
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

        private void AnimateDockSlide(int size)
        {
            // Starts from the current width, so a click in mid-slide reverses smoothly from
            // wherever the dock is. After it finishes, the animation keeps holding the end width
            // over the Width property.
            DoubleAnimation anim = new DoubleAnimation()
            {
                EasingFunction = new CircleEase(),
                From = gridDocked.Width,
                To = size,
                Duration = TimeSpan.FromMilliseconds(750)
            };
            gridDocked.BeginAnimation(FrameworkElement.WidthProperty, anim);
        }
        #endregion

        #region Device Search
        public async void btnFindDevices_Click(object sender, RoutedEventArgs e)
        {
           await BeginSearch();
        }

        public async Task BeginSearch(int milliseconds = 5000)
        {
            // The bar fills over the search time plus 500 ms (5500 ms by default), so it reaches
            // 100 just before the wait below ends at 6000 ms.
            DoubleAnimation animation = new DoubleAnimation
            {
                From = 0,
                To = 100,
                Duration = new Duration(TimeSpan.FromMilliseconds(milliseconds + 500))
            };
            // On completion the bar is animated back down to 0.
            animation.Completed += Animation_Completed;
            searchProgress.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, animation);

            AutoSetupWindow.Current.ShowLoading("Scanning network...");

            // The tree is cleared at once so that results from an earlier search are not shown
            // while the scan runs.
            tvDevices.Items.Clear();

            this.Cursor = Cursors.Wait;

            // Disabled until the wait ends, so a second search cannot overlap this one.
            btnFindDevices.IsEnabled = false;

            // The request timeout equals the search time. The extra 1000 ms of delay below gives
            // late replies time to arrive before the tree is rebuilt.
            AutoSetupWindow.Current.searchDevices.SendUdpRequest(TimeSpan.FromMilliseconds(milliseconds), SoltedexDiscoveryPort, SoltedexDiscoveryCommand);

            await Task.Delay(milliseconds + 1000);

            btnFindDevices.IsEnabled = true;

            this.Cursor = Cursors.Arrow;

            // Rebuilds the tree from the discovery list filled during the wait, then removes the
            // loading overlay.
            LoadDockedSearch();

            AutoSetupWindow.Current.HideLoading();

        }

        private void Animation_Completed(object sender, EventArgs e)
        {

            // Eases the progress bar from full back to empty over one second after the fill
            // animation ends.
            DoubleAnimation animation = new DoubleAnimation
            {
                From = 100,
                To = 0,
                Duration = new Duration(TimeSpan.FromMilliseconds(1000)),
                EasingFunction = new CircleEase()
            };
            searchProgress.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, animation);
        }

        private void SearchDevices_BroadcastDeviceReceived(object sender, ObviFen.DnakeHeartbeat.BroadcastDeviceReceivedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
            }));
        }

        private void Tvi_MouseMove(object sender, MouseEventArgs e)
        {
            // Passes the event to the control's base mouse-move handling before any drag logic
            // runs.
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The Tag is the discovery record. Only parent entries have this handler, but
                // mouse moves bubble up from child items, so dragging anywhere inside a device's
                // subtree drags that device.
                object dataObject = (sender as TreeViewItem).Tag;
                DataObject dragObject = new DataObject();
                dragObject.SetData("Object", dataObject);
                // DoDragDrop blocks until the drop ends. The tree is rebuilt afterwards so the
                // device's provision colour reflects any change the drop made to the list.
                DragDrop.DoDragDrop(this, dragObject, DragDropEffects.Copy | DragDropEffects.Move);
                LoadDockedSearch();
            }
        }

        private void chkHideProvisionedDevices_CheckState(object sender, RoutedEventArgs e)
        {
            // Checking or clearing the hide filter rebuilds the whole tree.
            LoadDockedSearch();
        }

        /// <summary>
        /// Rebuilds the docked tree from scratch on each call. When checkHighlighted is true, it
        /// also asks the grid to highlight duplicates afterwards.
        /// </summary>
        public void LoadDockedSearch(bool checkHighlighted = true)
        {
            tvDevices.Items.Clear();

            // Import stays disabled unless at least one entry panel is found below. That includes
            // the early return when no search has produced a list yet.
            btnImportDevices.IsEnabled = false;


            if (AutoSetupWindow.Current.searchDevices.DeviceDiscovery == null)
                return;

            // Sorting by MAC keeps the tree order stable between refreshes. Only entry panels are
            // shown; other device types are skipped.
            foreach (var item in AutoSetupWindow.Current.searchDevices.DeviceDiscovery.OrderBy(x => x.MAC))
            {
                if (item.Type == DeviceType.EntryPanel)
                {
                    btnImportDevices.IsEnabled = true;

                    bool isInProvListNetworkSettings = false;

                    #region Parent
                    StackPanel panelHeader = new StackPanel() { Orientation = Orientation.Horizontal };
                    // Default look is white with a grey outline and a "Not Provision". The oval
                    // stays like this for devices absent from the list that do not report
                    // Provisioned, and for listed devices reporting NotProvisioned.
                    Ellipse ovalProvisionState = new Ellipse() { Width = 12, Height = 12, Stroke = new SolidColorBrush(Colors.Gray), ToolTip = "Not Provision", Fill = new SolidColorBrush(Colors.White) };
                    Label lblMacAddress = new Label() { Content = item.MAC };
                    panelHeader.Children.Add(ovalProvisionState);
                    panelHeader.Children.Add(lblMacAddress);
                    var tvi = new TreeViewItem { Header = panelHeader, Tag = item };
                    #endregion

                    #region Child
                    var intercomItem = new TreeViewItem { Header = "Intercom", Tag = item };
                    // Only the intercom fields the device actually reported are listed.
                    if (item.Site != null)
                        intercomItem.Items.Add($"Site: {item.Site}");
                    if (item.Building != null)
                        intercomItem.Items.Add($"Building: {item.Building}");
                    if (item.Floor != null)
                        intercomItem.Items.Add($"Floor: {item.Floor}");
                    if (item.Room != null)
                        intercomItem.Items.Add($"Room: {item.Room}");
                    if (item.DeviceIndex != null)
                        intercomItem.Items.Add($"Panel Index: {item.DeviceIndex}");

                    tvi.Items.Add($"Panel Mode: {item.PanelMode}");

                    var networkItem = new TreeViewItem { Header = "Network", Tag = item };
                    networkItem.Items.Add($"DCHP: {(item.DHCP ? "Enabled" : "Disabled")}");
                    networkItem.Items.Add($"IP: {item.IP}");
                    // With DHCP enabled, mask, gateway and DNS are greyed out, as they come from
                    // the DHCP server.
                    networkItem.Items.Add(new Label { Content = $"Mask: {item.Mask}", Foreground = item.DHCP ? new SolidColorBrush(Colors.Gray) : new SolidColorBrush(Colors.Black), Margin = new Thickness(0), Padding = new Thickness(0) });
                    networkItem.Items.Add(new Label { Content = $"Gateway: {item.Gateway}", Foreground = item.DHCP ? new SolidColorBrush(Colors.Gray) : new SolidColorBrush(Colors.Black), Margin = new Thickness(0), Padding = new Thickness(0) });
                    networkItem.Items.Add(new Label { Content = $"DNS: {item.DNS}", Foreground = item.DHCP ? new SolidColorBrush(Colors.Gray) : new SolidColorBrush(Colors.Black), Margin = new Thickness(0), Padding = new Thickness(0) });

                    tvi.Items.Add($"MAC: {item.MAC}");
                    tvi.Items.Add($"Model: {item.Model}");
                    tvi.Items.Add(intercomItem);
                    tvi.Items.Add(networkItem);
                    #endregion

                    //Determine the state of the current heartbeat
                    ProvisionState state = ProvisionState.Unknown;

                    // The provision list is matched by MAC only; the first match is used.
                    if (GlobalVariables.ProvisionListItems.DoorSettings.FirstOrDefault(x => x.Network.MAC == item.MAC) != null)
                    {
                        isInProvListNetworkSettings = true;
                        var provItem = GlobalVariables.ProvisionListItems.DoorSettings.FirstOrDefault(x => x.Network.MAC == item.MAC);

                        // Any reported state other than NotProvisioned or Provisioned leaves state
                        // as Unknown and keeps the default oval.
                        switch (item.ProvisionState)
                        {
                            case ProvisionState.NotProvisioned:
                                state = ProvisionState.NotProvisioned;
                                break;
                            case ProvisionState.Provisioned:
                                // Global-mode panels are compared only on mode, site, index and
                                // DHCP. Missing device values count as site 0 and index 1, so a
                                // device with no Site matches a list entry whose Site is 0.
                                if (item.PanelMode == PanelType.Global
                                && !(provItem.Intercom.PanelMode == item.PanelMode
                                && provItem.Intercom.Site == (item.Site ?? 0)
                                && provItem.Intercom.PanelIndex == (item.DeviceIndex ?? 1)
                                && provItem.Network.DHCP_Enabled == item.DHCP))
                                {
                                    ovalProvisionState.Fill = new SolidColorBrush(Colors.OrangeRed);
                                    ovalProvisionState.Stroke = null;
                                    ovalProvisionState.ToolTip = "Provisioned - Settings Modified";
                                    state = ProvisionState.ProvisionedWithChanges;
                                }
                                else if (item.PanelMode != PanelType.Global
                                && !(provItem.Intercom.PanelMode == item.PanelMode
                                && provItem.Intercom.Site == (item.Site ?? 0)
                                && provItem.Intercom.Building == (item.Building ?? 0)
                                && provItem.Intercom.Floor == (item.Floor ?? 0)
                                && provItem.Intercom.Room == (item.Room ?? 0)
                                && provItem.Intercom.PanelIndex == (item.DeviceIndex ?? 1)
                                && provItem.Network.DHCP_Enabled == item.DHCP))
                                {
                                    ovalProvisionState.Fill = new SolidColorBrush(Colors.OrangeRed);
                                    ovalProvisionState.Stroke = null;
                                    ovalProvisionState.ToolTip = "Provisioned - Settings Modified";
                                    state = ProvisionState.ProvisionedWithChanges;
                                }
                                else if (!provItem.Network.DHCP_Enabled
                                    && (provItem.Network.IP != item.IP.ToString() || provItem.Network.Mask != item.Mask.ToString() || provItem.Network.Gateway != item.Gateway.ToString() || provItem.Network.DNS != item.DNS.ToString()))
                                {

                                    ovalProvisionState.Fill = new SolidColorBrush(Colors.OrangeRed);
                                    ovalProvisionState.Stroke = null;
                                    ovalProvisionState.ToolTip = "Provisioned - Settings Modified";
                                    state = ProvisionState.ProvisionedWithChanges;
                                }
                                else
                                {
                                    // Green means the device reports Provisioned and every
                                    // compared field agrees with the list entry.
                                    ovalProvisionState.Fill = new SolidColorBrush(Colors.LightGreen);
                                    ovalProvisionState.Stroke = null;
                                    ovalProvisionState.ToolTip = "Provisioned";
                                    state = ProvisionState.Provisioned;
                                }

                                if (provItem != null)
                                {
                                    // For DHCP entries, the addresses the device currently reports
                                    // are written back into the shared provision list. Every
                                    // refresh therefore changes the list's IP, mask, gateway and
                                    // DNS to match.
                                    if (provItem.Network.DHCP_Enabled)
                                    {
                                        provItem.Network.IP = item.IP.ToString();
                                        provItem.Network.Mask = item.Mask.ToString();
                                        provItem.Network.Gateway = item.Gateway.ToString();
                                        provItem.Network.DNS = item.DNS.ToString();
                                    }
                                }

                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // A device that reports Provisioned but has no list entry is shown sky
                        // blue; its state stays Unknown.
                        if (item.ProvisionState == ProvisionState.Provisioned)
                        {
                            ovalProvisionState.Fill = new SolidColorBrush(Colors.LightSkyBlue);
                            ovalProvisionState.Stroke = null;
                            ovalProvisionState.ToolTip = "Provisioned - Not in List";
                        }
                    }

                    tvi.MouseMove += Tvi_MouseMove;

                    // Only green devices that are in the list are hidden by the filter. Orange
                    // (modified), sky blue and white entries are always shown.
                    if (!((chkHideProvisionedDevices.IsChecked.GetValueOrDefault() && isInProvListNetworkSettings) && state == ProvisionState.Provisioned))
                    {
                        tvDevices.Items.Add(tvi);
                    }
                }
            }

            if (checkHighlighted)
                deviceListControl.HighlightDuplicate();

        }

        private async void btnImportDevices_Click(object sender, RoutedEventArgs e)
        {
            // The dialog result is nullable; null (dialog dismissed) is treated as No.
            var result = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Merge Settings from Site", "Selecting this option will merge settings and devices in the provision list with devices found on the current network. Devices and settings that are already in the provision list may be lost.\rAre you sure you would like to continue?", MessageBoxButton.YesNo);

            if (result ?? false)
            {
                // A fresh 5-second search runs first, so the merge uses current replies and not an
                // earlier scan.
                await BeginSearch(5000);

                AutoSetupWindow.Current.ShowLoading("Merging with provision list...");

                await Task.Delay(2000);
                foreach (var item in AutoSetupWindow.Current.searchDevices.DeviceDiscovery)
                {
                    if (item.Type == DeviceType.EntryPanel)
                    {
                        // An existing entry, matched by MAC, gets new Intercom and Network
                        // objects. Any list values not reported by the device are reset to the new
                        // objects' defaults.
                        var provListItem = GlobalVariables.ProvisionListItems.DoorSettings.FirstOrDefault(x => x.Network.MAC == item.MAC);
                        if (provListItem != null)
                        {
                            // The panel index defaults to 1 when unreported, matching the
                            // comparison rule used for the tree colours.
                            provListItem.Intercom = new PanelIntercomSettings() { PanelIndex = item.DeviceIndex ?? 1, PanelMode = item.PanelMode.Value };
                            provListItem.Network = new NetworkSettings() { DHCP_Enabled = item.DHCP, IP = item.IP.ToString(), Gateway = item.Gateway.ToString(), Mask = item.Mask.ToString(), DNS = item.DNS.ToString(), MAC = item.MAC };

                            if (item.Site != null)
                                provListItem.Intercom.Site = item.Site.Value;
                            if (item.Building != null)
                                provListItem.Intercom.Building = item.Building.Value;
                            if (item.Floor != null)
                                provListItem.Intercom.Floor = item.Floor.Value;
                            if (item.Room != null)
                                provListItem.Intercom.Room = item.Room.Value;
                        }
                        else
                        {
                            // New panels are appended, and the optional fields are then set
                            // through Last(). This relies on the added entry being the final
                            // element of DoorSettings.
                            GlobalVariables.ProvisionListItems.DoorSettings.Add(new DoorLocalSettings()
                            {
                                Intercom = new PanelIntercomSettings() { PanelIndex = item.DeviceIndex ?? 1, PanelMode = item.PanelMode.Value },
                                Network = new NetworkSettings() { DHCP_Enabled = item.DHCP, IP = item.IP.ToString(), Gateway = item.Gateway.ToString(), Mask = item.Mask.ToString(), DNS = item.DNS.ToString(), MAC = item.MAC }
                            });
                            if (item.Site != null)
                                GlobalVariables.ProvisionListItems.DoorSettings.Last().Intercom.Site = item.Site.Value;
                            if (item.Building != null)
                                GlobalVariables.ProvisionListItems.DoorSettings.Last().Intercom.Building = item.Building.Value;
                            if (item.Floor != null)
                                GlobalVariables.ProvisionListItems.DoorSettings.Last().Intercom.Floor = item.Floor.Value;
                            if (item.Room != null)
                                GlobalVariables.ProvisionListItems.DoorSettings.Last().Intercom.Room = item.Room.Value;
                        }
                    }
                }
                // The grid is refreshed and re-sorted, then the tree is rebuilt so the new list
                // entries change the provision colours.
                DoorDataGrid.Current.RefreshDataGrid();
                DoorDataGrid.Current.AutoSortView(false);
                LoadDockedSearch();
                AutoSetupWindow.Current.HideLoading();
            }
        }
        #endregion
    }
}
