/*
 * Shows the screen-device provisioning list, GlobalVariables.ProvisionListItems.ScreenSettings, in
 * a DataGrid and lets the user add, insert, delete, copy and paste rows or single cells, drop a
 * discovered device onto a row, toggle column groups and send selected rows to devices. The list
 * is a plain List, so every change to it is followed by RefreshDataGrid, which rebinds the grid.
 * Rebinding, editing, sorting, scrolling and selection all lead to HighlightDuplicate, which
 * resets the styling of the rows that have containers and runs one check per column. Each check's
 * hits are passed to FlagDuplicateCell, and the method then marks unassigned MACs, locks network
 * cells on DHCP rows and updates each row's missing flag. Two tri-state "select all" values for
 * DHCP and elevator are kept in step with the rows by RecheckAllSelected, and _allSelectedChanging
 * stops these updates from re-entering one another.
 */
using static ObviFen.DnakeHeartbeat;
using CyvoVel.Auto_Provisioning.Smart;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace CyvoVel.Auto_Provisioning
{
    /// <summary>
    /// Interaction logic for ScreenDataGrid.xaml
    /// </summary>
    public partial class ScreenDataGrid : UserControl
    {
        /// <summary>
        /// Each member's numeric value is used directly as an index into dgDeviceList.Columns, so
        /// the members must stay in the grid's column order. Ranges such as Dhcp..Dns (11 to 15),
        /// EnableSip..SipFromId (16 to 25) and EnableElevator..ElevatorPassword (26 to 29) are
        /// walked as contiguous runs by the visibility methods and HighlightDuplicate.
        /// </summary>
        public enum ColumnPosition
        {
            Icon,
            ProvisionID,
            DeploymentProfileID,
            ConfigurationProfileID,
            Site,
            Building,
            Floor,
            Room,
            DeviceType,
            SyncCode,
            MacAddress,
            Dhcp,
            IpAddress,
            Mask,
            Gateway,
            Dns,
            EnableSip,
            SipAddress,
            SipRealm,
            SipProxy,

            StunIp,
            StunPort,
            SipUsername,
            SipPassword,
            CallTimeOut,
            SipFromId,
            EnableElevator,
            ElevatorIp,
            ElevatorFloor,
            ElevatorPassword
        } //Position of Each Column

        #region Private Variables

        /// <summary>
        /// Re-entry guard shared by CheckUnCheckAll and the AllSelected*Changed and
        /// *_RecheckAllSelected methods. While it is true, those methods return at once, so writing
        /// a flag to every row cannot start another pass over the rows.
        /// </summary>
        private bool _allSelectedChanging;
        /// <summary>
        /// Tri-state: true when every row has the flag set, false when none has it, and null when
        /// the rows are mixed.
        /// </summary>
        private bool? _allSelectedDhcp = false;
        private bool? _allSelectedElevator = false;

        /// <summary>
        /// The most recently constructed instance, set in the constructor so that other windows can
        /// reach the grid without holding a reference.
        /// </summary>
        public static ScreenDataGrid Current;

        /// <summary>
        /// A List&lt;object&gt; snapshot taken by menuCopy_Click, or null when nothing is copied.
        /// menuPaste_Click and menuPasteHere_Click clear it after one use.
        /// </summary>
        private object copiedData;
        /// <summary>
        /// Displayed text of the cell copied by menuCopyCell_Click. It persists across pastes, so
        /// one copied value can be pasted into several cells.
        /// </summary>
        private string copiedCell;
        /// <summary>
        /// The row the context menu was last opened on. It is set in DataGridRow_ContextMenuOpening
        /// and decides whether any item is enabled.
        /// </summary>
        private DataGridRow selectedRow;
        /// <summary>
        /// Displayed text of the current cell, kept by dgDeviceList_SelectedCellsChanged. It is
        /// empty when the cell is not shown as a TextBlock, and that disables Copy Cell.
        /// </summary>
        private string selectedCell;

        /// <summary>
        /// Setting a new value first pushes it to every row through Dhcp_AllSelectedChanged and
        /// then mirrors it on the header checkbox. A null value (mixed) changes no row. Setting the
        /// same value again does nothing.
        /// </summary>
        public bool? AllSelectedDhcp
        {
            get => _allSelectedDhcp;
            set
            {
                if (value == _allSelectedDhcp)
                    return;

                _allSelectedDhcp = value;
                Dhcp_AllSelectedChanged();
                chkSelectAllDhcp.IsChecked = value;

            }
        }
        /// <summary>
        /// Works in the same way as AllSelectedDhcp, but for each row's Elevator_Enabled flag and
        /// the elevator header checkbox.
        /// </summary>
        public bool? AllSelectedElevator
        {
            get => _allSelectedElevator;
            set
            {
                if (value == _allSelectedElevator)
                    return;

                _allSelectedElevator = value;
                Elevator_AllSelectedChanged();
                chkSelectAllElevator.IsChecked = value;

            }
        }

        #endregion




        #region Public Variables

        /// <summary>
        /// Exposes the inner grid so other views can reach it through Current.
        /// </summary>
        public DataGrid DataGridObject { get; private set; }

        /// <summary>
        /// Rebuilt on every read from the enum, so the result lists one description for each
        /// DeviceNumber member.
        /// </summary>
        public string[] DeviceNumberTypes { get { return GetDeviceNumberTypes(); } }
        public string[] CallTimeoutEnums { get { return GetCallTimeoutEnums(); } }

        /// <summary>
        /// Follows the grid's CurrentItem when that is a ScreenLocalSettings, and is null
        /// otherwise. The single-row path of DeleteRow and the single-row context menu both depend
        /// on it.
        /// </summary>
        public object SelectedItem { get; private set; }
        public object MenuItem { get; private set; }

        public bool _IsDuplicateFields = false;
        /// <summary>
        /// AutoSetupWindow.CheckDuplicates runs only when the value flips. A HighlightDuplicate
        /// pass first sets it to false and then FlagDuplicateCell sets it to true on the first hit.
        /// So if the previous pass found duplicates and this one does too, CheckDuplicates runs
        /// twice: once for true to false and once for false to true.
        /// </summary>
        public bool IsDuplicateFields
        {
            get { return _IsDuplicateFields; }
            private set
            {
                if (value != _IsDuplicateFields)
                {
                    _IsDuplicateFields = value;
                    AutoSetupWindow.Current.CheckDuplicates();
                }
            }
        }
        #endregion

        /// <summary>
        /// Hooks the grid's events after InitializeComponent, because the named controls exist only
        /// from that point on.
        /// </summary>
        public ScreenDataGrid()
        {
            InitializeComponent();
            Current = this;
            DataGridObject = dgDeviceList;

            //EventHandlers
            dgDeviceList.Sorting += SearchResults_Sorting;
            dgDeviceList.Sorted += DgDeviceList_Sorted;

            dgDeviceList.CellEditEnding += DgDeviceList_CellEditEnding;
            dgDeviceList.BeginningEdit += DgDeviceList_BeginningEdit;

            // ItemsSource changes are observed through the property descriptor. Each rebind in
            // RefreshDataGrid (null, then the list) therefore calls HighlightDuplicate twice, and
            // the second call returns early while the first is still waiting on its delay.
            DependencyPropertyDescriptor prop = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid));
            if (prop != null)
            {
                prop.AddValueChanged(dgDeviceList, dgDeviceList_ItemsSourcePropertyChanged);
            }
            Loaded += ScreenDataGrid_Loaded;
        }

        /// <summary>
        /// RecheckAllSelected reads the global list, so it is skipped when the control is hosted by
        /// a designer.
        /// </summary>
        private void ScreenDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            bool designTimeMode = LicenseManager.UsageMode == LicenseUsageMode.Designtime;
            if (!designTimeMode) RecheckAllSelected();
        }

        /// <summary>
        /// Enum.GetNames lists the names in order of their underlying values, so the returned
        /// descriptions follow that order too. Each name is replaced in place by
        /// Helper.GetEnumDescription of its parsed value.
        /// </summary>
        private string[] GetCallTimeoutEnums()
        {
            string[] Names = Enum.GetNames(typeof(CallTimeOut));
            for (int i = 0; i < Names.Length; i++)
            {
                string description = Helper.GetEnumDescription((CallTimeOut)Enum.Parse(typeof(CallTimeOut), Names[i]));
                Names[i] = description;
            }
            return Names;
        }
        /// <summary>
        /// Same conversion as GetCallTimeoutEnums, applied to DeviceNumber.
        /// </summary>
        private string[] GetDeviceNumberTypes()
        {
            string[] Names = Enum.GetNames(typeof(DeviceNumber));
            for (int i = 0; i < Names.Length; i++)
            {
                string description = Helper.GetEnumDescription((DeviceNumber)Enum.Parse(typeof(DeviceNumber), Names[i]));
                Names[i] = description;
            }
            return Names;
        }
        /// <summary>
        /// True between BeginningEdit and CellEditEnding. While it is true,
        /// dgDeviceList_PreviewKeyDown filters keys instead of treating Delete as a row delete.
        /// </summary>
        private bool isEditing = false;

        /// <summary>
        /// Set together with a non-null copiedData. Paste items are enabled only when both hold.
        /// </summary>
        private bool isCopied = false;


        /// <summary>
        /// Any change of the grid's source can change which rows clash, so the highlighting is
        /// rebuilt.
        /// </summary>
        private void dgDeviceList_ItemsSourcePropertyChanged(object sender, EventArgs e)
        {
            HighlightDuplicate();
        }

        /// <summary>
        /// isEditing switches on the key filter in dgDeviceList_PreviewKeyDown.
        /// </summary>
        private void DgDeviceList_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Brings the header checkboxes in line with the rows before a cell starts editing.
            RecheckAllSelected();
            isEditing = true;
        }

        /// <summary>
        /// CellEditEnding fires before the edited value is written back to the row, so
        /// RecheckAllSelected is queued to run once the value is in.
        /// </summary>
        private void DgDeviceList_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(RecheckAllSelected));
            isEditing = false;
            // HighlightDuplicate waits 50 ms before it reads the rows, so it does its work after
            // this handler has returned.
            SmartScreenView.Current.LoadDockedSearch();
            HighlightDuplicate();
        }
        /// <summary>
        /// For the six address-like columns, the default sort is replaced by IpAddressResultSort.
        /// Setting e.Handled stops the grid's own string sort. Any other column falls through to
        /// the grid's default sort. Failures are only written to the console.
        /// </summary>
        private void SearchResults_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                DataGridColumn column = e.Column;

                if (column.SortMemberPath == "Network.IP" ||
                   column.SortMemberPath == "Network.Mask" ||
                    column.SortMemberPath == "Network.Gateway" ||
                    column.SortMemberPath == "Network.DNS" ||
                    column.SortMemberPath == "SIP.Realm" ||
                    column.SortMemberPath == "SIP.StunServerIP")
                {
                    // Prevent automatic sorting
                    IComparer comparer = null;
                    e.Handled = true;

                    // The direction toggles from the column's current one. A first click (null) or
                    // a descending column gives Ascending, and an ascending column gives
                    // Descending.
                    ListSortDirection direction = ((column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending);
                    column.SortDirection = direction;

                    // The grid's source is a List, and its default view is a ListCollectionView,
                    // which is the only kind of view that offers CustomSort.
                    ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(dgDeviceList.ItemsSource);

                    comparer = new IpAddressResultSort(direction, column.SortMemberPath);
                    // Assigning CustomSort re-sorts the view at once.
                    lcv.CustomSort = comparer;

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
        }
        private void dgDeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The row is taken from CurrentItem rather than SelectedItem. With several rows
            // selected, the property therefore holds the row that has keyboard focus.
            if (dgDeviceList.CurrentItem != null && dgDeviceList.CurrentItem is ScreenLocalSettings)
            {
                SelectedItem = dgDeviceList.CurrentItem as ScreenLocalSettings;
                RecheckAllSelected();
                HighlightDuplicate();
            }
            else
            {
                SelectedItem = null;
            }
        }
        /// <summary>
        /// Every item is disabled first and then enabled per case. With more than one row selected,
        /// the row actions (delete, copy, paste, send) and, when AutoSetupWindow's matching
        /// checkbox is ticked, the two profile setters are enabled. With one row, items are enabled
        /// only when the focused row is the one held in SelectedItem, and the profile setters stay
        /// disabled.
        /// </summary>
        private void DataGridRow_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            selectedRow = sender as DataGridRow;
            menuInsert.IsEnabled = false;

            menuPaste.IsEnabled = false;
            menuDelete.IsEnabled = false;
            menuCopy.IsEnabled = false;
            menuCopyCell.IsEnabled = false;
            menuPasteCell.IsEnabled = false;
            menuProvisionDevice.Header = "Send to Device";
            menuProvisionDevice.IsEnabled = false;
            menuConfigureDevice.Header = "Send to Device";
            menuConfigureDevice.IsEnabled = false;
            menuSetConfiguration.IsEnabled = false;
            menuSetProvision.IsEnabled = false;

            if (selectedRow != null)
            {
                if (dgDeviceList.SelectedItems != null && dgDeviceList.SelectedItems.Count > 1)
                {
                    menuDelete.IsEnabled = true;
                    menuCopy.IsEnabled = true;
                    menuProvisionDevice.Header = "Send to Devices";
                    menuProvisionDevice.IsEnabled = true;
                    menuConfigureDevice.Header = "Send to Devices";
                    menuConfigureDevice.IsEnabled = true;
                    // Paste needs a snapshot that menuCopy_Click took.
                    menuPaste.IsEnabled = isCopied && copiedData != null ? true : false;
                    if (AutoSetupWindow.Current.chkEnableDeploymentProfiles.IsChecked.GetValueOrDefault()) menuSetProvision.IsEnabled = true;
                    if (AutoSetupWindow.Current.chkEnableRoomConfiguration.IsChecked.GetValueOrDefault()) menuSetConfiguration.IsEnabled = true;
                }
                else
                {
                    if (dgDeviceList.CurrentItem != null && dgDeviceList.CurrentItem is ScreenLocalSettings && SelectedItem == (dgDeviceList.CurrentItem as ScreenLocalSettings))
                    {
                        // Insert needs a selected index, because menuInsert_Click inserts at the
                        // selected row's position in the list.
                        menuInsert.IsEnabled = dgDeviceList.SelectedIndex > -1;
                        menuDelete.IsEnabled = true;
                        menuCopy.IsEnabled = true;
                        menuProvisionDevice.Header = "Send to Device";
                        menuProvisionDevice.IsEnabled = true;
                        menuConfigureDevice.Header = "Send to Device";
                        // A ConfigurationProfileID of 0 means no configuration profile, which is
                        // also what the "None" menu item sets. Such a row cannot be sent a
                        // configuration.
                        menuConfigureDevice.IsEnabled = ((ScreenLocalSettings)dgDeviceList.CurrentItem).ConfigurationProfileID == 0 ? false : true;
                        menuCopyCell.IsEnabled = string.IsNullOrEmpty(selectedCell) ? false : true;
                        // Paste Cell needs both copied text and a current text cell to receive it.
                        menuPasteCell.IsEnabled = !string.IsNullOrEmpty(copiedCell) && menuCopyCell.IsEnabled ? true : false;

                        menuPaste.IsEnabled = isCopied && copiedData != null ? true : false;
                    }
                }

            }

        }

        /// <summary>
        /// Disables the row actions once the menu closes. The profile setters and the headers are
        /// left alone, because DataGridRow_ContextMenuOpening resets them on the next open.
        /// </summary>
        private void DataGrid_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            menuInsert.IsEnabled = false;

            menuPaste.IsEnabled = false;
            menuDelete.IsEnabled = false;
            menuCopy.IsEnabled = false;
            menuCopyCell.IsEnabled = false;
            menuPasteCell.IsEnabled = false;
            menuProvisionDevice.IsEnabled = false;
            menuConfigureDevice.IsEnabled = false;
        }

        /// <summary>
        /// A Device dropped on a row gives that row the device's MAC after a confirmation.
        /// Provision IDs are compared case-insensitively. state stays -1 when the user declines,
        /// becomes 1 to take only the MAC and keep the row's ID, and becomes 2 to take both the MAC
        /// and the device's ID, upper-cased. Example: a row ID of "ab12" and a device ID of "AB12"
        /// compare equal, so state is 1 with no further question.
        /// </summary>
        private async void DataGridRow_Drop(object sender, DragEventArgs e)
        {
            DataGridRow _selectedRow = sender as DataGridRow;
            var data = e.Data.GetData("Object");
            if (data != null && data is Device)
            {
                var dropItem = data as Device;
                var RowItem = (ScreenLocalSettings)_selectedRow.Item;
                var confirm = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Provision Assignment", "Are you sure that you want to assign this device and its MAC Address to the selected row in the provision table?", MessageBoxButton.YesNo);
                // A declined or dismissed first dialog (false) ends the drop with no change.
                if (confirm == false)
                    return;
                int state = -1;
                if (RowItem.ProvisionID.ToUpper() != dropItem.ProvisionID.ToUpper())
                {
                    // A device with no ID, or with only whitespace, asks a single question, and a
                    // Yes keeps the row's ID (state 1).
                    if (string.IsNullOrEmpty(dropItem.ProvisionID) || string.IsNullOrWhiteSpace(dropItem.ProvisionID))
                    {
                        var assign = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Assign To Provision", string.Format("There is no stored Provision ID for this device and will therefore be overwritten by the one stored in the provision table. Are you sure you want update Provision ID for this item in the table to:\r\nProvision ID - '{0}'?", RowItem.ProvisionID.ToUpper()), MessageBoxButton.YesNo);
                        if (assign.GetValueOrDefault())
                            state = 1;
                    }
                    else
                    {
                        // This notice is informational. Its result is not used, and the choice is
                        // made by the two questions that follow.
                        await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Choose Provision ID", string.Format("There are two different Provision IDs found for this assignment '{0}' & '{1}'. You will need to confirm which Provision ID you would like to keep.", string.IsNullOrEmpty(dropItem.ProvisionID) ? " " : dropItem.ProvisionID.ToUpper(), string.IsNullOrEmpty(RowItem.ProvisionID) ? " " : RowItem.ProvisionID.ToUpper()), MessageBoxButton.OK);
                        var first = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Use Device Provision ID", string.Format("Would you like to use the Provision ID '{0}' from the device?", string.IsNullOrEmpty(dropItem.ProvisionID) ? " " : dropItem.ProvisionID.ToUpper()), MessageBoxButton.YesNo);
                        if (first.GetValueOrDefault())
                        {
                            state = 2;
                        }
                        else
                        { 
                            // Reached only when the device's ID is refused. Declining here as well
                            // leaves state at -1, so the row is not touched.
                            var second = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Use Table Provision ID", string.Format("Would you like to use the Provision ID '{0}' from the table?", string.IsNullOrEmpty(RowItem.ProvisionID) ? " " : RowItem.ProvisionID.ToUpper()), MessageBoxButton.YesNo);
                            if (second.GetValueOrDefault())
                            {
                                state = 1;
                            }
                        }
                    }
                }
                else
                {
                    state = 1;
                }
                if (state > -1)
                {
                    switch (state)
                    {
                        case 1:
                            RowItem.Network.MAC = dropItem.MAC;
                            break;
                        case 2:
                            RowItem.Network.MAC = dropItem.MAC;
                            RowItem.ProvisionID = dropItem.ProvisionID.ToUpper();
                            break;
                    }
                    // A new MAC can create or resolve MAC duplicates, so the highlighting and the
                    // docked search are refreshed.
                    HighlightDuplicate();
                    SmartScreenView.Current.LoadDockedSearch();
                }

            }
        }


        /// <summary>
        /// Sorts the global list by site, building, floor, room and then device number, rebinds the
        /// grid to the sorted list and, when save is true, saves the configuration. OrderBy is
        /// stable, so rows with equal keys keep their relative order. The loading overlay stays up
        /// until the save finishes.
        /// </summary>
        public async void AutoSortView(bool save = true)
        {
            AutoSetupWindow.Current.ShowLoading("Sorting...");
            RefreshDataGrid();

            var newOrderedList =  GlobalVariables.ProvisionListItems.ScreenSettings.OrderBy(x => x.Intercom.Site).ThenBy(x => x.Intercom.Building).ThenBy(x => x.Intercom.Floor).ThenBy(x => x.Intercom.Room).ThenBy(x => x.Intercom.DeviceNumber).ToList();
            // ToList builds a new list, so the reference check passes and the global list is
            // replaced by the sorted copy. The grid is still bound to the old list until the next
            // RefreshDataGrid.
            if (newOrderedList != GlobalVariables.ProvisionListItems.ScreenSettings) GlobalVariables.ProvisionListItems.ScreenSettings = newOrderedList;

            RefreshDataGrid();
            if (save) await AutoSetupWindow.Current.SaveConfigurations(false,false);
            AutoSetupWindow.Current.HideLoading();
            HighlightDuplicate();

        }


        /// <summary>
        /// A null argument creates one new row seeded from the last row in the list. The seed keeps
        /// the last row's site, building and floor and takes the next room number. A non-null array
        /// is appended as given. In both cases the rows go to the end of the list and the grid is
        /// rebound.
        /// </summary>
        public async void AddRow(ScreenLocalSettings[] configs)
        {
            if (configs == null)
            {
                configs = new ScreenLocalSettings[1];
                configs[0] = new ScreenLocalSettings();
                if (GlobalVariables.ProvisionListItems.ScreenSettings.Count > 0)
                {
                    var last = GlobalVariables.ProvisionListItems.ScreenSettings.Last();
                    if (last != null)
                    {
                        configs[0].Intercom.Site = last.Intercom.Site;
                        configs[0].Intercom.Building = last.Intercom.Building;
                        configs[0].Intercom.Floor = last.Intercom.Floor;


                        // Rooms run up to 99, floors up to 98 and buildings up to 999, and each
                        // overflow wraps to 1 and carries into the next level with a notice.
                        // Example: a last row at site 1, building 2, floor 3, room 99 gives site
                        // 1, building 2, floor 4, room 1.
                        if (last.Intercom.Room < 99)
                        {
                            configs[0].Intercom.Room = last.Intercom.Room + 1;
                        }
                        else
                        {
                            configs[0].Intercom.Room = 1;
                            AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Maximum Room Reached", "Cannot automatically increment room number, maximum room number has been reached.");
                            if (last.Intercom.Floor < 98)
                            {
                                // Floor was copied from the last row above, so the increment gives
                                // the last row's floor plus one.
                                configs[0].Intercom.Floor++;
                            }
                            else
                            {
                                configs[0].Intercom.Floor = 1;
                                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Maximum Floor Reached", "Cannot automatically increment floor number, maximum floor number has been reached.");
                                if (last.Intercom.Building < 999)
                                {
                                    configs[0].Intercom.Building++;
                                }
                                else
                                {
                                    configs[0].Intercom.Building = 1;
                                    configs[0].Intercom.Site++;
                                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Maximum Building Reached", "Cannot automatically increment building number, maximum building number has been reached.");
                                    // When the building carries into the site, the row is still
                                    // added for any last site below 99. At a last site of 99 or
                                    // more, a notice is shown and no row is added.
                                    if (last.Intercom.Site < 99)
                                    {

                                    }
                                    else
                                    {
                                        AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Maximum Site Reached", "OHHHH NOOOOO..... You need a bigger site. Are you sure you have that many sites and building???");
                                        return;
                                    }
                                }
                            }
                        }


                      
                        configs[0].Network.DHCP_Enabled = last.Network.DHCP_Enabled;
                        if (!configs[0].Network.DHCP_Enabled)
                        {
                            IPAddress ip = IPAddress.Parse(last.Network.IP);
                            byte[] ipBytes = ip.GetAddressBytes();
                            ipBytes[3]++;
                            configs[0].Network.IP = new IPAddress(ipBytes).ToString();
                            configs[0].Network.Mask = last.Network.Mask;
                            configs[0].Network.Gateway = last.Network.Gateway;
                            configs[0].Network.DNS = last.Network.DNS;
                        }
                        // SIP details are copied only when the last row has SIP enabled. Otherwise
                        // the new row keeps the defaults of a new ScreenLocalSettings.
                        configs[0].SIP.Sip_Enabled = last.SIP.Sip_Enabled;
                        if (configs[0].SIP.Sip_Enabled)
                        {
                            configs[0].SIP.CallTimeout = last.SIP.CallTimeout;
                            configs[0].SIP.Host2Id_Enabled = last.SIP.Host2Id_Enabled;
                            configs[0].SIP.OutboundProxy = last.SIP.OutboundProxy;
                            configs[0].SIP.Realm = last.SIP.Realm;

                            configs[0].SIP.SipRegisterAddress = last.SIP.SipRegisterAddress;

                            configs[0].SIP.StunServerIP = last.SIP.StunServerIP;
                            configs[0].SIP.StunServerPort = last.SIP.StunServerPort;

                            configs[0].SIP.SipUsername = last.SIP.SipUsername;
                            configs[0].SIP.SipPassword = last.SIP.SipPassword;
                        }
                        // Elevator floors, IPs and password are copied only when elevator is
                        // enabled on the last row.
                        configs[0].Elevator.Elevator_Enabled = last.Elevator.Elevator_Enabled;
                        if (configs[0].Elevator.Elevator_Enabled)
                        {
                            configs[0].Elevator.Elevator_Floors = last.Elevator.Elevator_Floors;
                            configs[0].Elevator.Elevator_IPs = last.Elevator.Elevator_IPs;
                            configs[0].Elevator.Elevator_Password = last.Elevator.Elevator_Password;
                        }
                    }
                }
            }
            GlobalVariables.ProvisionListItems.ScreenSettings.AddRange(configs);
            RefreshDataGrid();
            // Waits half a second after the rebind and then refreshes the view. The highlighting
            // and the docked search are updated only when that view supports sorting.
            await Task.Delay(500);
            ICollectionView cvTasks = CollectionViewSource.GetDefaultView(dgDeviceList.ItemsSource);
            if (cvTasks != null)
            {
                if (cvTasks.CanSort)
                {
                    cvTasks.Refresh();
                    HighlightDuplicate();
                    SmartScreenView.Current.LoadDockedSearch();
                }
            }
        }

        /// <summary>
        /// With more than one row selected, all of them are removed after a single confirmation.
        /// Otherwise the row held in SelectedItem is removed after confirmation, and with no such
        /// row nothing happens. Rows are removed from the global list only; the grid sees the
        /// change when RefreshDataGrid rebinds it.
        /// </summary>
        public async void DeleteRow()
        {
            IList SelectedItems = dgDeviceList.SelectedItems;

            if (SelectedItems != null && SelectedItems.Count > 1)
            {
                var result = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Delete Rows", "Selecting this option will remove the selected rows.\rAre you sure you would like to continue?", MessageBoxButton.YesNo);

                if (result.GetValueOrDefault())
                {
                    // A List raises no change notifications, so the grid's SelectedItems stays
                    // unchanged while this loop removes the same rows from the global list.
                    foreach (ScreenLocalSettings item in SelectedItems)
                    {
                        GlobalVariables.ProvisionListItems.ScreenSettings.Remove(item);
                    }
                    RefreshDataGrid();
                    ICollectionView cvTasks = CollectionViewSource.GetDefaultView(dgDeviceList.ItemsSource);
                    if (cvTasks != null)
                    {
                        if (cvTasks.CanSort)
                        {
                            cvTasks.Refresh();
                            HighlightDuplicate();
                            SmartScreenView.Current.LoadDockedSearch();
                        }
                    }
                }
            }
            else
            {
                if (SelectedItem != null)
                {
                    var result = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Delete Row", "Selecting this option will remove the current selected row.\rAre you sure you would like to continue?", MessageBoxButton.YesNo);
                    if (result.GetValueOrDefault())
                    {
                        GlobalVariables.ProvisionListItems.ScreenSettings.Remove((ScreenLocalSettings)SelectedItem);
                        // SelectedItem is cleared so that a second Delete press does not target a
                        // row that is no longer in the list.
                        SelectedItem = null;
                        RefreshDataGrid();
                        ICollectionView cvTasks = CollectionViewSource.GetDefaultView(dgDeviceList.ItemsSource);
                        if (cvTasks != null)
                        {
                            if (cvTasks.CanSort)
                            {
                                cvTasks.Refresh();
                                HighlightDuplicate();
                                SmartScreenView.Current.LoadDockedSearch();
                            }
                        }
                    }
                }

            }

        }


        private void menuAdd_Click(object sender, RoutedEventArgs e)
        {
            AddRow(null);
        }
        private void menuDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteRow();
        }
        /// <summary>
        /// copiedData holds a snapshot of the rows selected at Copy, so a later change of selection
        /// does not change what Paste duplicates.
        /// </summary>
        public void menuCopy_Click(object sender, RoutedEventArgs e)
        {
            // The previous snapshot is dropped first, so copying with nothing selected leaves
            // nothing to paste.
            isCopied = false;
            copiedData = null;
            if (dgDeviceList.SelectedItems != null && dgDeviceList.SelectedItems.Count > 0)
            {
                copiedData = new List<object>(dgDeviceList.SelectedItems.Cast<object>());
                isCopied = true;
            }
        }
        
        /// <summary>
        /// Setting the source to null and then back to the same list makes the grid rebuild its
        /// rows. A plain List gives no change notifications, so this is how additions, removals and
        /// reorders become visible. Each assignment also triggers
        /// dgDeviceList_ItemsSourcePropertyChanged.
        /// </summary>
        public void RefreshDataGrid()
        {
            dgDeviceList.ItemsSource = null;
            dgDeviceList.ItemsSource = GlobalVariables.ProvisionListItems.ScreenSettings;
            dgDeviceList.Items.Refresh();
            dgDeviceList.UpdateLayout();
        }


        /// <summary>
        /// A row is marked missing when discovery has found at least one device but none of them
        /// has the row's MAC and a non-empty Firmware. With no discovery results, every row is
        /// marked present. An exception for one row is ignored, and that row keeps its previous
        /// flag.
        /// </summary>
        private void DisplayMissingDevices()
        {
            foreach (ScreenLocalSettings item in GlobalVariables.ProvisionListItems.ScreenSettings)
            {
                try
                {
                    if (AutoSetupWindow.Current.searchDevices.DeviceDiscovery != null && AutoSetupWindow.Current.searchDevices.DeviceDiscovery.Count > 0 && AutoSetupWindow.Current.searchDevices.DeviceDiscovery.FirstOrDefault(x => x.MAC == item.Network.MAC && !string.IsNullOrEmpty(x.Firmware)) == null)
                    {
                        item.IsMissing = true;
                    }
                    else
                    {
                        item.IsMissing = false;
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// Keeps HighlightDuplicate from running more than one pass at a time. Calls made while a
        /// pass is running return at once and are not queued.
        /// </summary>
        private bool _isProcessing = false;

        /// <summary>
        /// Rebuilds the duplicate and warning styling for the rows that have containers.
        /// ContainerFromIndex returns null for rows that have not been generated, so
        /// DgDeviceList_ScrollChanged runs this again as rows come into view. Each row is reset,
        /// then the column checks flag their hits, then each row gets the MAC and DHCP styling, and
        /// finally the missing flags and the docked search are updated.
        /// </summary>
        public async void HighlightDuplicate()
        {
            if (StaticVariables.DesignTime) return;
            if (_isProcessing)
                return;

            _isProcessing = true;
            // The delay lets the caller's pending work, such as a rebind or a committed edit,
            // finish before the rows are read. Calls that arrive during the delay return at the
            // _isProcessing check.
            await Task.Delay(50);
            IsDuplicateFields = false;
            List<DataGridRow> rowList = new List<DataGridRow>();

            for (int i = 0; i < dgDeviceList.Items.Count; i++)
            {
                DataGridRow row = (DataGridRow)dgDeviceList.ItemContainerGenerator.ContainerFromIndex(i);
                if (row != null)
                {
                    row.BorderBrush = null;
                    row.BorderThickness = new Thickness(0);
                    // An unflagged row gets a 10-unit left margin with no border. A flagged row
                    // gets a 10-unit left border and no left margin, so cells line up in both
                    // states.
                    row.Margin = new Thickness(10, 0, 0, 0);
                    (row.Item as ScreenLocalSettings).IsDuplicated = false;
                    (row.Item as ScreenLocalSettings).DuplicatedFields = new List<string>();
                    rowList.Add(row);
                }
            }

            if (GlobalVariables.ProvisionListItems.ScreenSettings.Count > 0 && rowList.Count > 0)
            {
                for (int i = 0; i < dgDeviceList.Columns.Count; i++)
                {
                    DataGridColumn column = dgDeviceList.Columns[i];

                    if (column is DataGridTextColumn)
                    {

                        // Checks are picked by the column's header text, so a header renamed in
                        // the grid silently drops its check.
                        switch (column.Header)
                        {

                            case "Provisioning ID":
                                {

                                    var duplicates = ProvisionDuplicateList(GlobalVariables.ProvisionListItems.ScreenSettings);
                                    FlagDuplicateCell(rowList, column, duplicates);
                                    break;
                                }
                            // All four location columns use one check keyed on site, building,
                            // floor, room and device number. A clash on that full key therefore
                            // flags all four cells of each clashing row.
                            case "Site":
                            case "Building":
                            case "Floor":
                            case "Room":
                                {

                                    var duplicates = IntercomDuplicateList(GlobalVariables.ProvisionListItems.ScreenSettings);
                                    FlagDuplicateCell(rowList, column, duplicates);
                                    break;
                                }
                            case "Sync Code":
                                {

                                    var duplicates = SyncCodeCheckList(GlobalVariables.ProvisionListItems.ScreenSettings);
                                    // Sync-code mismatches use an orange border, a tooltip and an
                                    // inset orange band instead of the default red.
                                    FlagDuplicateCell(rowList, column, duplicates, Colors.Orange, new LinearGradientBrush()
                                    {
                                        GradientStops = new GradientStopCollection()
                                    {
                                        new GradientStop()
                                        {
                                            Color = Color.FromArgb(0,0,0,0),
                                            Offset = 0.04
                                        },
                                        new GradientStop()
                                        {
                                            Color = Colors.Orange,
                                            Offset = 0.05
                                        },
                                        new GradientStop()
                                        {
                                            Color = Colors.Orange,
                                            Offset = 0.95
                                        },
                                        new GradientStop()
                                        {
                                            Color = Color.FromArgb(0,0,0,0),
                                            Offset = 0.96
                                        }
                                    },
                                        StartPoint = new Point(0, 0),
                                        EndPoint = new Point(1, 0),
                                    }, "Sync Code Mismatch");
                                    break;
                                }
                            case "IP Address":
                                {

                                    var duplicates = IpDuplicateList(GlobalVariables.ProvisionListItems.ScreenSettings);
                                    FlagDuplicateCell(rowList, column, duplicates);
                                    break;
                                }
                            case "MAC Address":
                                {

                                    var duplicates = MacDuplicateList(GlobalVariables.ProvisionListItems.ScreenSettings);
                                    FlagDuplicateCell(rowList, column, duplicates);
                                    break;
                                }
                            case "SIP Username":
                                {

                                    var duplicates = SipDuplicateList(GlobalVariables.ProvisionListItems.ScreenSettings);
                                    FlagDuplicateCell(rowList, column, duplicates);
                                    break;
                                }
                            // Elevator problems fill the whole cell orange, because the two
                            // gradient stops share one colour from edge to edge.
                            case "Elevator IP Addresses":
                            case "Elevator Floor":
                                {

                                    var duplicates = ElevatorCheckList(GlobalVariables.ProvisionListItems.ScreenSettings);
                                    FlagDuplicateCell(rowList, column, duplicates, Colors.Orange, new LinearGradientBrush()
                                    {
                                        GradientStops = new GradientStopCollection()
                                        {
                                            new GradientStop()
                                            {
                                                Color = Colors.Orange,
                                                Offset = 0.0
                                            },
                                            new GradientStop()
                                            {
                                                Color = Colors.Orange,
                                                Offset = 1.0
                                            }
                                        },
                                        StartPoint = new Point(0, 0),
                                        EndPoint = new Point(1, 0),
                                    }, "Elevator entries are invalid");
                                    break;
                                }
                        }
                    }
                }

            }

            foreach (DataGridRow row in rowList)
            {
                bool highlightNetworkRow = false;
                // The MAC cell is looked up by its ColumnPosition index.
                DataGridCell macCell = Helper.GetCell(dgDeviceList, row, (int)ColumnPosition.MacAddress);
                if (macCell != null)
                {

                    // A row whose MAC is the all-zero text gets the "MAC Not Assigned" tooltip, an
                    // inset orange band on the cell and, after the loop below, an orange row
                    // border.
                    if ((row.Item as ScreenLocalSettings).Network.MAC == "00:00:00:00:00:00")
                    {
                        macCell.ToolTip = "MAC Not Assigned";
                        highlightNetworkRow = true;
                        // The stops at 0.04/0.05 and 0.95/0.96 leave thin transparent strips at
                        // both horizontal ends, so the colour shows as a band inset within the
                        // cell.
                        macCell.Background = new LinearGradientBrush()
                        {
                            GradientStops = new GradientStopCollection()
                            {
                                new GradientStop()
                                {
                                    Color = Color.FromArgb(0,0,0,0),
                                    Offset = 0.04
                                },
                                new GradientStop()
                                {
                                    Color = Colors.Orange,
                                    Offset = 0.05
                                },
                                new GradientStop()
                                {
                                    Color = Colors.Orange,
                                    Offset = 0.95
                                },
                                new GradientStop()
                                {
                                    Color = Color.FromArgb(0,0,0,0),
                                    Offset = 0.96
                                }
                            },
                            StartPoint = new Point(0, 0),
                            EndPoint = new Point(1, 0),
                        };
                    }
                    else
                    {
                        macCell.ClearValue(ToolTipProperty);
                    }
                }

                try
                {
                    // Walks the IP, Mask, Gateway and DNS columns (12 to 15). On a DHCP row their
                    // visible cells are disabled, and on a static row they are enabled again.
                    for (var c = (int)ColumnPosition.IpAddress; c <= (int)ColumnPosition.Dns; c++)
                    {
                        DataGridColumn column = dgDeviceList.Columns[c];
                        if ((row.Item as ScreenLocalSettings).Network.DHCP_Enabled)
                        {
                            if (dgDeviceList.Columns[c].Visibility == Visibility.Visible) Helper.GetCell(dgDeviceList, row, c).IsEnabled = false;
                            // Passing an empty list makes FlagDuplicateCell only clear the
                            // background and tooltip of Mask, Gateway and DNS for this row. The IP
                            // column is excluded, so IP clashes flagged earlier in this pass stay
                            // shown.
                            if (c > (int)ColumnPosition.IpAddress && c <= (int)ColumnPosition.Dns)
                            {
                                FlagDuplicateCell(new List<DataGridRow>() { row }, column, new List<ScreenLocalSettings>());
                            }
                        }
                        else
                        {
                            if (c > (int)ColumnPosition.IpAddress && c <= (int)ColumnPosition.Dns)
                            {
                                FlagDuplicateCell(new List<DataGridRow>() { row }, column, new List<ScreenLocalSettings>());

                            }
                            if (dgDeviceList.Columns[c].Visibility == Visibility.Visible) Helper.GetCell(dgDeviceList, row, c).IsEnabled = true;
                        }
                    }

                    // This runs after the column checks, so an unassigned MAC gives the row an
                    // orange border even when a check had set it red.
                    if (highlightNetworkRow)
                    {
                        row.BorderBrush = new SolidColorBrush(Colors.Orange);
                        row.BorderThickness = new Thickness(10, 2, 0, 2);
                        row.Margin = new Thickness(0, 2, 0, 2);
                    }
                }
                catch (Exception ex)
                {
                }
            }
            _isProcessing = false;
            // Missing flags are refreshed only after the pass, using the list rather than the
            // visible rows, so rows that are not on screen are updated too.
            DisplayMissingDevices();
            SmartScreenView.Current.LoadDockedSearch(false);

        }

        private IEnumerable<ScreenLocalSettings> IpDuplicateList(List<ScreenLocalSettings> rows)
        {
            List<ScreenLocalSettings> IpDuplicates = new List<ScreenLocalSettings>();

            var duplicates = from s in rows
                             group s by new { s.Network.DHCP_Enabled, s.Network.IP } into g
                             where g.Count() > 1
                             from y in g
                             where y.Network.DHCP_Enabled == false
                             select y;
            IpDuplicates.AddRange(duplicates);

            // Against the door panels too; DHCP rows hold no address of their own, so they are left out.
            foreach (ScreenLocalSettings scr in rows.Where(x => !x.Network.DHCP_Enabled))
            {
                if (GlobalVariables.ProvisionListItems.DoorSettings.Any(sc => !sc.Network.DHCP_Enabled && sc.Network.IP == scr.Network.IP))
                {
                    IpDuplicates.Add(scr);
                }
            }

            return IpDuplicates;
        }

        /// <summary>
        /// Returns every row whose site, building, floor, room and device number all match another
        /// row's. Rows in the same room with different device numbers do not clash.
        /// </summary>
        private IEnumerable<ScreenLocalSettings> IntercomDuplicateList(List<ScreenLocalSettings> rows)
        {
            var intercomDuplicates = from s in rows
                                     group s by new { s.Intercom.Site, s.Intercom.Building, s.Intercom.Floor, s.Intercom.Room, s.Intercom.DeviceNumber } into g
                                     where g.Count() > 1
                                     from y in g
                                     select y;


            return intercomDuplicates;
        }

        /// <summary>
        /// The SIP flag is part of the key, and only SIP-enabled rows are returned. So two rows
        /// with the same username clash only when both have SIP on, and two SIP-enabled rows with
        /// the same empty username also clash.
        /// </summary>
        private IEnumerable<ScreenLocalSettings> SipDuplicateList(List<ScreenLocalSettings> rows)
        {
            var sipDuplicates = from s in rows
                                group s by new { s.SIP.Sip_Enabled, s.SIP.SipUsername } into g
                                where g.Count() > 1
                                from y in g
                                where y.SIP.Sip_Enabled == true
                                select y;
            return sipDuplicates;
        }
        /// <summary>
        /// Rows sharing a MAC are returned, except for rows whose MAC is the all-zero text.
        /// Unassigned rows therefore never clash with each other.
        /// </summary>
        private IEnumerable<ScreenLocalSettings> MacDuplicateList(List<ScreenLocalSettings> rows)
        {
            var macDuplicates = from s in rows
                                group s by new { s.Network.MAC } into g
                                where g.Count() > 1
                                from y in g
                                select y
                                into j
                                where j.Network.MAC != "00:00:00:00:00:00"
                                select j;
            return macDuplicates;
        }

        /// <summary>
        /// Rows sharing a provision ID are returned, except for rows whose ID is exactly the empty
        /// string.
        /// </summary>
        private IEnumerable<ScreenLocalSettings> ProvisionDuplicateList(List<ScreenLocalSettings> rows)
        {
            var provisionDuplicates = from s in rows
                                      group s by new { s.ProvisionID } into g
                                      where g.Count() > 1
                                      from y in g
                                      where y.ProvisionID != ""
                                      select y;
            return provisionDuplicates;
        }
        private IEnumerable<ScreenLocalSettings> ElevatorCheckList(List<ScreenLocalSettings> rows)
        {
            List<ScreenLocalSettings> elevatorCheckList = new List<ScreenLocalSettings>();
            foreach (ScreenLocalSettings screen in rows)
            {
                if (screen.Elevator?.Elevator_Enabled == true && (screen.Elevator?.Elevator_IPs?.Count > 0 || screen.Elevator?.Elevator_Floors?.Count > 0))
                {
                    if (screen.Elevator.Elevator_IPs.Any(x => x == "0.0.0.0"))
                    {
                        elevatorCheckList.Add(screen);
                    }
                    else if (screen.Elevator.Elevator_Floors.Any(x => x == 0))
                    {
                        elevatorCheckList.Add(screen);
                    }
                    else
                    {
                        if (screen.Elevator.Elevator_IPs.Count > 1 && screen.Elevator.Elevator_Floors.Count == 1)
                        {
                            continue;
                        }

                        if (screen.Elevator.Elevator_IPs.Count != screen.Elevator.Elevator_Floors.Count)
                            elevatorCheckList.Add(screen);
                    }
                }
            }

            return elevatorCheckList;
        }
        /// <summary>
        /// For each master row, the rows whose DeviceNumber value is above zero and that sit in the
        /// master's site, building, floor and room are collected, and those whose SyncCode differs
        /// from the master's are returned. Every group has at least one member, so the grouping
        /// filters nothing and the room match does the selection. Example: a master in room 1-1-1-1
        /// with code 123 and a slave there with code 456 gives the slave.
        /// </summary>
        private IEnumerable<ScreenLocalSettings> SyncCodeCheckList(List<ScreenLocalSettings> rows)
        {
            List<ScreenLocalSettings> slaveList = new List<ScreenLocalSettings>();

            List<ScreenLocalSettings>  masterList = new List<ScreenLocalSettings>();

            List<ScreenLocalSettings> compareList = new List<ScreenLocalSettings>();

            masterList = rows.FindAll(x => x.Intercom.DeviceNumber == DeviceNumber.Master);
            slaveList = rows.FindAll(x => (int)x.Intercom.DeviceNumber > 0);

            foreach (ScreenLocalSettings master in masterList)
            {
                var duplicates = from s in slaveList
                                 group s by new { s.Intercom.Site, s.Intercom.Building, s.Intercom.Floor, s.Intercom.Room } into g
                                 where g.Count() > 0
                                 from y in g
                                 where y.Intercom.Site == master.Intercom.Site && y.Intercom.Building == master.Intercom.Building && y.Intercom.Floor == master.Intercom.Floor && y.Intercom.Room == master.Intercom.Room
                                    select y;
                if (duplicates.Count() > 0)
                {
                    foreach (var device in duplicates)
                    {
                        if (device.Intercom.SyncCode != master.Intercom.SyncCode)
                            compareList.Add(device);
                    }
                }
            }

            return compareList;
        }

        /// <summary>
        /// Clears the background and tooltip of the column's cell in every given row, then flags
        /// each item in duplicates whose row is among them. A flagged row gets a border, red by
        /// default, and the cell gets a band, also red by default, plus the optional tooltip. The
        /// item is marked duplicated and the column header is added to its DuplicatedFields. A
        /// column that is not visible is shown for the duration and set to Collapsed at the end.
        /// Any exception ends the method quietly.
        /// </summary>
        private void FlagDuplicateCell(List<DataGridRow> rows, DataGridColumn column, IEnumerable<ScreenLocalSettings> duplicates, Color? borderColour = null, LinearGradientBrush bgColour = null, string tooltip = null)
        {
            try
            {
                var visibility = column.Visibility;
                if(column.Visibility != Visibility.Visible)
                {
                    column.Visibility = Visibility.Visible;
                }

                foreach (DataGridRow row in rows)
                {
                    DataGridCell cell = Helper.GetCell(dgDeviceList, row, column.DisplayIndex);
                    if (cell != null)
                    {
                        cell.ClearValue(DataGridCell.BackgroundProperty);
                        cell.ClearValue(DataGridCell.ToolTipProperty);
                    }
                }


                foreach (ScreenLocalSettings item in duplicates)
                {
                    // Any hit sets the flag, even when the item's row has no container, so
                    // AutoSetupWindow learns about clashes in rows that are not on screen.
                    IsDuplicateFields = true;
                    DataGridRow row = rows.Find(x => (x.Item as ScreenLocalSettings) == item);
                    if (row != null)
                    {
                        DataGridCell cell = Helper.GetCell(dgDeviceList, row, column.DisplayIndex);
                        if (cell != null)
                        {
                            if (!string.IsNullOrEmpty(tooltip))
                            {
                                cell.ToolTip = tooltip;
                            }
                            (cell.DataContext as ScreenLocalSettings).IsDuplicated = true;
                            (cell.DataContext as ScreenLocalSettings).DuplicatedFields.Add(column.Header.ToString());
                            if (borderColour == null)
                            {
                                row.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 207, 16, 47));
                            }
                            else
                            {
                                row.BorderBrush = new SolidColorBrush(borderColour.Value);
                            }
                            
                            // Same 10-unit left border with zero margin as the unassigned-MAC
                            // styling, matching the 10-unit margin of unflagged rows.
                            row.BorderThickness = new Thickness(10, 2, 0, 2);
                            row.Margin = new Thickness(0, 2, 0, 2);
                            if (bgColour == null)
                            {
                                cell.Background = new LinearGradientBrush()
                                {
                                    GradientStops = new GradientStopCollection()
                                    {
                                        new GradientStop()
                                        {
                                            Color = Color.FromArgb(0,0,0,0),
                                            Offset = 0.04
                                        },
                                        new GradientStop()
                                        {
                                            Color = Color.FromArgb(255, 227, 51, 39),
                                            Offset = 0.05
                                        },
                                        new GradientStop()
                                        {
                                            Color = Color.FromArgb(255, 227,51,39),
                                            Offset = 0.95
                                        },
                                        new GradientStop()
                                        {
                                            Color = Color.FromArgb(0,0,0,0),
                                            Offset = 0.96
                                        }
                                    },
                                    StartPoint = new Point(0, 0),
                                    EndPoint = new Point(1, 0),
                                };
                            }
                            else
                            {
                                cell.Background = bgColour;
                            }                   
                            
                        }
                    }

                }

                if(visibility != Visibility.Visible)
                {
                    column.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Inserts a blank row at the selected row's position in the list, which differs from its
        /// position in the grid's view while the view is sorted.
        /// </summary>
        private void menuInsert_Click(object sender, RoutedEventArgs e)
        {
            if (dgDeviceList.SelectedIndex > -1)
            {
                // Inserting at the selected row's index in the list puts the blank row just before
                // it.
                GlobalVariables.ProvisionListItems.ScreenSettings.Insert(GlobalVariables.ProvisionListItems.ScreenSettings.IndexOf((ScreenLocalSettings)dgDeviceList.SelectedItem), new ScreenLocalSettings());
                RefreshDataGrid();
            }
        }

        private void menuCopyCell_Click(object sender, RoutedEventArgs e)
        {
            // Only non-empty text is copied, so an earlier copy survives a click on an empty or
            // non-text cell.
            if (!string.IsNullOrEmpty(selectedCell)) copiedCell = selectedCell;
        }

        /// <summary>
        /// The copied text is typed into the current cell's editor and committed, so it reaches the
        /// row's item through the column's binding, as a user's edit does.
        /// </summary>
        private void menuPasteCell_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(copiedCell))
            {
                DataGridCellInfo info = dgDeviceList.CurrentCell;
                FrameworkElement element = info.Column.GetCellContent(info.Item);
                // Only cells shown as a TextBlock take a paste. Checkbox and combo columns are
                // left alone.
                if (element != null && element is TextBlock)
                {
                    dgDeviceList.BeginEdit();
                    // Once editing has begun, a text column's content is a TextBox. The whole row
                    // is then committed, so its binding writes the value and CellEditEnding runs
                    // as it does for a typed edit.
                    if (info.Column.GetCellContent(info.Item) is TextBox editor)
                    {
                        editor.Text = copiedCell;
                        dgDeviceList.CommitEdit(DataGridEditingUnit.Row, true);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one new row to the end of the list for each copied row, with fresh Intercom,
        /// Network, SIP and Elevator objects holding the copied values. ProvisionID and the profile
        /// IDs are not set, so they keep a new row's defaults. The copies share location, IP and
        /// MAC with their originals, so the next highlight pass shows them as clashes. The snapshot
        /// is cleared afterwards, so each copy can be pasted once.
        /// </summary>
        public void menuPaste_Click(object sender, RoutedEventArgs e)
        {

            if (isCopied && copiedData != null)
            {
                try
                {
                    // copiedData is the List<object> built by menuCopy_Click. Cast throws while
                    // enumerating if an element is not a ScreenLocalSettings, and the catch then
                    // keeps the rows added so far.
                    IList _copiedData = (IList)copiedData;
                    var data = _copiedData.Cast<ScreenLocalSettings>();
                    if (data != null)
                    {
                        foreach (var item in data)
                        {
                            var copy = new ScreenLocalSettings()
                            {
                                Intercom = new ScreenIntercomSettings()
                                {
                                    Building = item.Intercom.Building,
                                    DeviceNumber = item.Intercom.DeviceNumber,
                                    Floor = item.Intercom.Floor,
                                    Room = item.Intercom.Room,
                                    Site = item.Intercom.Site,
                                    SyncCode = item.Intercom.SyncCode
                                },
                                Network = new NetworkSettings()
                                {
                                    DHCP_Enabled = item.Network.DHCP_Enabled,
                                    DNS = item.Network.DNS,
                                    Gateway = item.Network.Gateway,
                                    IP = item.Network.IP,
                                    MAC = item.Network.MAC,
                                    Mask = item.Network.Mask,
                                },
                                SIP = new SipSettings()
                                {
                                    CallTimeout = item.SIP.CallTimeout,
                                    Host2Id_Enabled = item.SIP.Host2Id_Enabled,
                                    OutboundProxy = item.SIP.OutboundProxy,
                                    Realm = item.SIP.Realm,
                                    SipPassword = item.SIP.SipPassword,
                                    SipRegisterAddress = item.SIP.SipRegisterAddress,
                                    SipUsername = item.SIP.SipUsername,
                                    Sip_Enabled = item.SIP.Sip_Enabled,
                                    StunServerIP = item.SIP.StunServerIP,
                                    StunServerPort = item.SIP.StunServerPort,
                                },
                                Elevator = new ElevatorSettings()
                                {
                                    Elevator_Enabled = item.Elevator.Elevator_Enabled,
                                    Elevator_Floors = item.Elevator.Elevator_Floors,
                                    Elevator_IPs = item.Elevator.Elevator_IPs,
                                    Elevator_Password = item.Elevator.Elevator_Password
                                }
                            };

                            GlobalVariables.ProvisionListItems.ScreenSettings.Add(copy);
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                RefreshDataGrid();
                isCopied = false;
                copiedData = null;

            }
        }

        /// <summary>
        /// Inserts one copied row just before the selected row. With more than one copied row
        /// nothing is inserted, but the grid is still rebound and the copy is still cleared.
        /// </summary>
        private void menuPasteHere_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgDeviceList.SelectedIndex > -1)
                {
                    if (isCopied && copiedData != null)
                    {
                        IList _copiedData = (IList)copiedData;
                        var data = _copiedData.Cast<ScreenLocalSettings>();
                        if (data != null && data.Count() == 1)
                        {
                            var item = data.ElementAt(0);
                            var copy = new ScreenLocalSettings()
                            {
                                Intercom = new ScreenIntercomSettings()
                                {
                                    Building = item.Intercom.Building,
                                    DeviceNumber = item.Intercom.DeviceNumber,
                                    Floor = item.Intercom.Floor,
                                    Room = item.Intercom.Room,
                                    Site = item.Intercom.Site,
                                    SyncCode = item.Intercom.SyncCode
                                },
                                Network = new NetworkSettings()
                                {
                                    DHCP_Enabled = item.Network.DHCP_Enabled,
                                    DNS = item.Network.DNS,
                                    Gateway = item.Network.Gateway,
                                    IP = item.Network.IP,
                                    MAC = item.Network.MAC,
                                    Mask = item.Network.Mask,
                                },
                                SIP = new SipSettings()
                                {
                                    CallTimeout = item.SIP.CallTimeout,
                                    Host2Id_Enabled = item.SIP.Host2Id_Enabled,
                                    OutboundProxy = item.SIP.OutboundProxy,
                                    Realm = item.SIP.Realm,
                                    SipPassword = item.SIP.SipPassword,
                                    SipRegisterAddress = item.SIP.SipRegisterAddress,
                                    SipUsername = item.SIP.SipUsername,
                                    Sip_Enabled = item.SIP.Sip_Enabled,
                                    StunServerIP = item.SIP.StunServerIP,
                                    StunServerPort = item.SIP.StunServerPort,
                                },
                                Elevator = new ElevatorSettings()
                                {
                                    Elevator_Enabled = item.Elevator.Elevator_Enabled,
                                    Elevator_Floors = item.Elevator.Elevator_Floors,
                                    Elevator_IPs = item.Elevator.Elevator_IPs,
                                    Elevator_Password = item.Elevator.Elevator_Password
                                }
                            };
                            GlobalVariables.ProvisionListItems.ScreenSettings.Insert(GlobalVariables.ProvisionListItems.ScreenSettings.IndexOf((ScreenLocalSettings)dgDeviceList.SelectedItem), copy);

                        }

                        RefreshDataGrid();
                        isCopied = false;
                        copiedData = null;

                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Each visibility method indexes Columns by ColumnPosition, so it depends on the enum
        /// matching the grid's column order.
        /// </summary>
        public void DeploymentColumnVisibility(Visibility visibility)
        {
            dgDeviceList.Columns[(int)ColumnPosition.DeploymentProfileID].Visibility = visibility;

        }
        public void NetworkColumnsVisibility(Visibility visibility)
        {
            // Hides or shows DHCP, IP, Mask, Gateway and DNS (columns 11 to 15).
            for (int i = (int)ColumnPosition.Dhcp; i <= (int)ColumnPosition.Dns; i++)
            {
                dgDeviceList.Columns[i].Visibility = visibility;
            }
        }
        public void SipColumnsVisibility(Visibility visibility)
        {
            // Covers the SIP run from Enable SIP to SIP From ID (columns 16 to 25).
            for (int i = (int)ColumnPosition.EnableSip; i <= (int)ColumnPosition.SipFromId; i++)
            {
                dgDeviceList.Columns[i].Visibility = visibility;
            }
        }
        public void ElevatorColumnsVisibility(Visibility visibility)
        {
            // Covers Enable Elevator through Elevator Password (columns 26 to 29).
            for (int i = (int)ColumnPosition.EnableElevator; i <= (int)ColumnPosition.ElevatorPassword; i++)
            {
                dgDeviceList.Columns[i].Visibility = visibility;
            }
        }
        public void ConfigurationColumnVisibility(Visibility visibility)
        {
            dgDeviceList.Columns[(int)ColumnPosition.ConfigurationProfileID].Visibility = visibility;

        }

        /// <summary>
        /// Records the displayed text of the current cell for Copy Cell. It is reset to empty
        /// first, so a non-text cell, no selection or a failed lookup all leave nothing to copy.
        /// The column is taken by its display index and the row by the selected index.
        /// </summary>
        private void dgDeviceList_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            selectedCell = string.Empty;
            try
            {
                DataGridCellInfo info = (sender as DataGrid).CurrentCell;
                if ((sender as DataGrid).SelectedIndex > -1)
                {
                    FrameworkElement element = (sender as DataGrid).Columns[(sender as DataGrid).CurrentColumn.DisplayIndex].GetCellContent((sender as DataGrid).Items[(sender as DataGrid).SelectedIndex]);
                    if (element != null && element is TextBlock)
                    {
                        selectedCell = (element as TextBlock).Text;
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Sends the selected ScreenLocalSettings rows to AutoSetupWindow as a configuration push.
        /// With no selection nothing is sent.
        /// </summary>
        private async Task SelectConfigurationList()
        {
            if (dgDeviceList.SelectedItems != null && dgDeviceList.SelectedItems.Count > 0)
            {
                List<ScreenLocalSettings> selected = new List<ScreenLocalSettings>();
                foreach (var item in dgDeviceList.SelectedItems)
                {
                    if (item is ScreenLocalSettings)
                        selected.Add(item as ScreenLocalSettings);
                }
                await AutoSetupWindow.Current.SendUdpScreenConfiguration(selected.ToArray());

            }
        }

        /// <summary>
        /// Same selection as SelectConfigurationList, pushed with PushType.UDPImprov.
        /// </summary>
        private async Task SelectProvisionList()
        {
            if (dgDeviceList.SelectedItems != null && dgDeviceList.SelectedItems.Count > 0)
            {
                List<ScreenLocalSettings> selected = new List<ScreenLocalSettings>();
                foreach (var item in dgDeviceList.SelectedItems)
                {
                    if (item is ScreenLocalSettings)
                        selected.Add(item as ScreenLocalSettings);
                }
                await AutoSetupWindow.Current.PushConfig(AutoSetupWindow.PushType.UDPImprov, selected.ToArray());

            }
        }

        private async void menuConfigureDevice_Click(object sender, RoutedEventArgs e)
        {
            await SelectConfigurationList();
        }
        private async void menuProvisionDevice_Click(object sender, RoutedEventArgs e)
        {
            await SelectProvisionList();
        } 
        /// <summary>
        /// The configuration push finishes before the provision push starts.
        /// </summary>
        private async void menuSendEverythingToDevice_Click(object sender, RoutedEventArgs e)
        {
            await SelectConfigurationList();
            await SelectProvisionList();
        }

        /// <summary>
        /// While a cell is being edited in an address-like column, any key other than a digit, a
        /// period, Delete, Backspace, Left, Right, Return, Escape, Tab or Ctrl+A is swallowed.
        /// While no cell is being edited, Delete removes the selected rows through DeleteRow.
        /// </summary>
        private void dgDeviceList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (isEditing)
            {
                DataGridColumn column = dgDeviceList.CurrentCell.Column;
                if (column.SortMemberPath == "Network.IP" ||
                    column.SortMemberPath == "Network.Mask" ||
                    column.SortMemberPath == "Network.Gateway" ||
                    column.SortMemberPath == "Network.DNS" ||
                    column.SortMemberPath == "Elevator.IP" ||
                    column.SortMemberPath == "SIP.Realm" ||
                    column.SortMemberPath == "SIP.StunServerIP")
                {
                    if (e.Key != Key.D0 &&
                        e.Key != Key.NumPad0 &&

                        e.Key != Key.D1 &&
                        e.Key != Key.NumPad1 &&

                        e.Key != Key.D2 &&
                        e.Key != Key.NumPad2 &&

                        e.Key != Key.D3 &&
                        e.Key != Key.NumPad3 &&

                        e.Key != Key.D4 &&
                        e.Key != Key.NumPad4 &&

                        e.Key != Key.D5 &&
                        e.Key != Key.NumPad5 &&

                        e.Key != Key.D6 &&
                        e.Key != Key.NumPad6 &&

                        e.Key != Key.D7 &&
                        e.Key != Key.NumPad7 &&

                        e.Key != Key.D8 &&
                        e.Key != Key.NumPad8 &&

                        e.Key != Key.D9 &&
                        e.Key != Key.NumPad9 &&

                        e.Key != Key.OemPeriod &&
                        e.Key != Key.Decimal &&

                        e.Key != Key.Delete &&
                        e.Key != Key.Back &&
                        e.Key != Key.Left &&
                        e.Key != Key.Right &&
                        e.Key != Key.Return &&
                        e.Key != Key.Escape &&
                        e.Key != Key.Tab &&
                        (e.Key != Key.A || Keyboard.Modifiers != ModifierKeys.Control)
                        )
                    {

                        e.Handled = true;

                    }
                    else
                    {
                    }
                }
            }
            else if (e.Key == Key.Delete)
            {
                try
                {
                    DeleteRow();
                }
                catch
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Cannot Delete", "There was a problem in deleting the selected row(s), please check that you are not currently editing any fields and that no duplicates exist.");
                }
            }
        }

        /// <summary>
        /// Scrolling can bring rows that have no styling yet into view, because each pass styles
        /// only rows that have containers.
        /// </summary>
        private void DgDeviceList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            HighlightDuplicate();
        }
        /// <summary>
        /// Selects nothing, scrolls the item into view and then fades a blue highlight on its row.
        /// The row is found by the first row in the view with the same MAC, so rows sharing a MAC
        /// all lead to the first of them. The opacity drops by 0.05 every 50 ms, roughly a second
        /// in all. Clicks on the grid are blocked meanwhile, and afterwards the row background is
        /// reset by index parity.
        /// </summary>
        public async Task GotoItem(ScreenLocalSettings item)
        {
            List<ScreenLocalSettings> listItems = new List<ScreenLocalSettings>();
            for (int index = 0; index < dgDeviceList.Items.Count; index++)
            {
                listItems.Add(dgDeviceList.Items[index] as ScreenLocalSettings);
            }
            int itemIndex = listItems.FindIndex(x => x.Network.MAC == item.Network.MAC);
            dgDeviceList.SelectedItem = null;
            dgDeviceList.ScrollIntoView(item);

            if (itemIndex > -1)
            {
                dgDeviceList.IsHitTestVisible = false;
                DataGridRow row = Helper.GetRow(dgDeviceList, itemIndex);
                row.Background = new SolidColorBrush(Colors.DeepSkyBlue);
                row.Background.Opacity = 1;
                double opacity = 1.0;
                while (row.Background.Opacity > 0)
                {
                    opacity -= 0.05;
                    row.Background.Opacity = opacity;
                    await Task.Delay(50);
                }
                row.Background.Opacity = 1.0;
                // Even indexes get a transparent background and odd ones a light grey, matching an
                // alternating-row look.
                int mod = itemIndex % 2;
                if (mod == 0)
                {
                    row.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00FFFFFF");
                }
                else
                {
                    row.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFE3E3E3");
                }
                dgDeviceList.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Rows that share site, building, floor, room and IP form a group. In a group that mixes
        /// unassigned and assigned MACs, the first unassigned row is queued for removal. In a group
        /// where every MAC is unassigned, the first row is queued. Every member of a group queues
        /// the same row, and removing it once takes it out. Example: MACs [zero, zero, real] remove
        /// only the first zero row per run. Device number is not part of the match.
        /// </summary>
        private void menuCleanDuplicates_Click(object sender, RoutedEventArgs e)
        {
            List<ScreenLocalSettings> toRemove = new List<ScreenLocalSettings>();
            foreach (ScreenLocalSettings screen in GlobalVariables.ProvisionListItems.ScreenSettings)
            {
                List<ScreenLocalSettings> matches = GlobalVariables.ProvisionListItems.ScreenSettings.FindAll(x => x.Intercom.Site == screen.Intercom.Site && x.Intercom.Building == screen.Intercom.Building && x.Intercom.Floor == screen.Intercom.Floor && x.Intercom.Room == screen.Intercom.Room && x.Network.IP == screen.Network.IP);
                if (matches != null && matches.Count > 1)
                {
                    if (matches.Exists(x => x.Network.MAC == "00:00:00:00:00:00") && matches.Exists(x => x.Network.MAC != "00:00:00:00:00:00"))
                    {
                        ScreenLocalSettings unassigned = matches.Find(x => x.Network.MAC == "00:00:00:00:00:00");
                        toRemove.Add(unassigned);
                    }
                    else if (matches.All(x => x.Network.MAC == "00:00:00:00:00:00"))
                    {
                        toRemove.Add(matches[0]);
                    }
                }
            }
            if (toRemove.Count > 0)
            {
                foreach (ScreenLocalSettings config in toRemove)
                {
                    GlobalVariables.ProvisionListItems.ScreenSettings.Remove(config);
                }
                RefreshDataGrid();
            }

        }

        /// <summary>
        /// Rebuilt on each open. "Global" has no Tag and comes first, followed by one item per
        /// deployment profile with that profile in its Tag.
        /// </summary>
        private void PopulateProvisionMenuItem()
        {
            menuSetProvision.Items.Clear();
            MenuItem mnuGlobal = new MenuItem()
            {
                Header = "Global"
            };
            mnuGlobal.Click += SetProvisionMenuItem_Click;
            menuSetProvision.Items.Add(mnuGlobal);
            if (GlobalVariables.ProvisionListItems.DeploymentProfile != null)
            {
                foreach (GlobalSettings item in GlobalVariables.ProvisionListItems.DeploymentProfile)
                {
                    MenuItem mnu = new MenuItem();
                    mnu.Header = item.Description;
                    mnu.Tag = item;
                    mnu.Click += SetProvisionMenuItem_Click;
                    menuSetProvision.Items.Add(mnu);
                }
            }
        }

        private void SetProvisionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (dgDeviceList.SelectedItems != null && dgDeviceList.SelectedItems.Count > 0)
            {
                if (sender != null && sender is MenuItem)
                {
                    // Profiles are matched by description, ignoring case, not by the menu item's
                    // Tag. The first profile with a matching description wins. "Global", the
                    // item with no profile in its Tag, sets the rows back to the global settings.
                    var selection = (GlobalVariables.ProvisionListItems.DeploymentProfile as IEnumerable<GlobalSettings>)?.FirstOrDefault(x => x.Description.ToLower() == ((MenuItem)sender).Header.ToString().ToLower());
                    // A profile item whose description no longer matches any profile changes
                    // nothing, because its Tag is set but selection is null.
                    if (selection != null || ((MenuItem)sender).Tag == null)
                    {
                        foreach (var row in dgDeviceList.SelectedItems)
                        {
                            if (row is ScreenLocalSettings) (row as ScreenLocalSettings).DeploymentProfileID = selection?.DeploymentProfileID ?? 0;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Rebuilt like the deployment menu. "None" has no Tag and comes first, followed by one
        /// item per configuration profile.
        /// </summary>
        private void PopulateConfigurationMenuItem()
        {
            menuSetConfiguration.Items.Clear();
            MenuItem mnuGlobal = new MenuItem()
            {
                Header = "None"
            };
            mnuGlobal.Click += SetConfigurationMenuItem_Click;
            menuSetConfiguration.Items.Add(mnuGlobal);
            if (GlobalVariables.ProvisionListItems.ConfigurationProfile != null)
            {
                foreach (ConfigurationSettings item in GlobalVariables.ProvisionListItems.ConfigurationProfile)
                {
                    MenuItem mnu = new MenuItem();
                    mnu.Header = item.Description;
                    mnu.Tag = item;
                    mnu.Click += SetConfigurationMenuItem_Click;
                    menuSetConfiguration.Items.Add(mnu);
                }
            }
        }

        private void SetConfigurationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (dgDeviceList.SelectedItems != null && dgDeviceList.SelectedItems.Count > 0)
            {
                if (sender != null && sender is MenuItem)
                {
                    // Same description match as deployment profiles. "None", the item with no
                    // profile in its Tag, clears the rows' configuration profile.
                    var selection = (GlobalVariables.ProvisionListItems.ConfigurationProfile as IEnumerable<ConfigurationSettings>)?.FirstOrDefault(x => x.Description.ToLower() == ((MenuItem)sender).Header.ToString().ToLower());
                    if (selection != null || ((MenuItem)sender).Tag == null)
                    {
                        foreach (var row in dgDeviceList.SelectedItems)
                        {
                            // A null selection stores 0, which DataGridRow_ContextMenuOpening
                            // reads as "no configuration" when it decides whether Configure is
                            // enabled.
                            if (row is ScreenLocalSettings) (row as ScreenLocalSettings).ConfigurationProfileID = selection?.ConfigurationProfileID ?? 0;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Repopulating on each open keeps the submenu in line with the current profile list.
        /// </summary>
        private void MenuSetConfiguration_ContextMenuOpening(object sender, RoutedEventArgs e)
        {
            PopulateConfigurationMenuItem();
        }

        private void MenuSetProvision_ContextMenuOpening(object sender, RoutedEventArgs e)
        {
            PopulateProvisionMenuItem();
        }

        /// <summary>
        /// Sorting moves items between row containers, so the styling is rebuilt.
        /// </summary>
        private void DgDeviceList_Sorted(object sender, RoutedEventArgs e)
        {
            HighlightDuplicate();
        }

        /// <summary>
        /// Applies a header checkbox to every row in the grid's view. The checkbox is picked by its
        /// text, and the column by literal display indexes that match ColumnPosition: 11 is Dhcp,
        /// 16 EnableSip, 25 SipFromId and 26 EnableElevator. Nothing happens unless that column is
        /// a checkbox column.
        /// </summary>
        private void CheckUnCheckAll(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            DataGridCheckBoxColumn cbx = null;
            switch (cb.Content.ToString())
            {
                case "Enable DHCP":
                    cbx = dgDeviceList.Columns.OfType<DataGridCheckBoxColumn>().FirstOrDefault(c => c.DisplayIndex == 11);
                    break;
                case "Enable SIP":
                    cbx = dgDeviceList.Columns.OfType<DataGridCheckBoxColumn>().FirstOrDefault(c => c.DisplayIndex == 16);
                    break;
                case "SIP 'from' Identifier":
                    cbx = dgDeviceList.Columns.OfType<DataGridCheckBoxColumn>().FirstOrDefault(c => c.DisplayIndex == 25);
                    break;
                case "Enable Elevator":
                    cbx = dgDeviceList.Columns.OfType<DataGridCheckBoxColumn>().FirstOrDefault(c => c.DisplayIndex == 26);
                    break;

            }
            if (cb != null && cbx != null && dgDeviceList?.Items != null)
            {
                foreach (var item in dgDeviceList.Items)
                {
                    if (!(item is ScreenLocalSettings)) continue;
                    // The guard is held while each row is written, so any recheck or AllSelected
                    // change that runs during the write returns at once.
                    _allSelectedChanging = true;
                    switch (cb.Content.ToString())
                    {
                        case "Enable DHCP":
                            ((ScreenLocalSettings)item).Network.DHCP_Enabled = (bool)cb.IsChecked;

                            break;
                        case "Enable SIP":
                            ((ScreenLocalSettings)item).SIP.Sip_Enabled =  (bool)cb.IsChecked;

                            break;
                        case "SIP 'from' Identifier":
                            ((ScreenLocalSettings)item).SIP.Host2Id_Enabled = (bool)cb.IsChecked;
                            break;
                        case "Enable Elevator":
                            ((ScreenLocalSettings)item).Elevator.Elevator_Enabled = (bool)cb.IsChecked;
                            break;

                    }
                    _allSelectedChanging = false;
                }
            }
        }


        /// <summary>
        /// True or false is written to every row's DHCP flag, and null (mixed) leaves the rows as
        /// they are. The guard stops a recheck from calling back into this method.
        /// </summary>
        private void Dhcp_AllSelectedChanged()
        {
            if (_allSelectedChanging)
                return;
            try
            {
                _allSelectedChanging = true;
                if (AllSelectedDhcp == true)
                {
                    foreach (var item in GlobalVariables.ProvisionListItems.ScreenSettings)
                        item.Network.DHCP_Enabled = true;
                }
                else if (AllSelectedDhcp == false)
                {
                    foreach (var item in GlobalVariables.ProvisionListItems.ScreenSettings)
                        item.Network.DHCP_Enabled = false;
                }
            }
            finally
            {
                _allSelectedChanging = false;
            }
        }
        /// <summary>
        /// Derives the tri-state from the rows: all on gives true, all off gives false, and
        /// otherwise null. An empty list satisfies All, so it gives true. A missing list makes both
        /// checks false, so it gives null.
        /// </summary>
        private void Dhcp_RecheckAllSelected()
        {
            if (_allSelectedChanging)
                return;
            try
            {
                if (GlobalVariables.ProvisionListItems?.ScreenSettings?.All(x => x.Network?.DHCP_Enabled == true) ?? false)
                    AllSelectedDhcp = true;
                else if (GlobalVariables.ProvisionListItems?.ScreenSettings?.All(x => x.Network?.DHCP_Enabled == false) ?? false)
                    AllSelectedDhcp = false;
                else AllSelectedDhcp = null;
            }
            finally
            {
                _allSelectedChanging = false;
            }
        }


        private void Elevator_AllSelectedChanged()
        {
            if (_allSelectedChanging)
                return;
            try
            {
                _allSelectedChanging = true;
                if (AllSelectedElevator == true)
                {
                    foreach (var item in GlobalVariables.ProvisionListItems.ScreenSettings)
                        item.Elevator.Elevator_Enabled = true;
                }
                else if (AllSelectedElevator == false)
                {
                    foreach (var item in GlobalVariables.ProvisionListItems.ScreenSettings)
                        item.Elevator.Elevator_Enabled = false;
                }
            }
            finally
            {
                _allSelectedChanging = false;
            }
        }
        /// <summary>
        /// Same derivation for elevator. A row with no Elevator object counts as neither all-on nor
        /// all-off, so it makes the result null.
        /// </summary>
        private void Elevator_RecheckAllSelected()
        {
            if (_allSelectedChanging)
                return;
            try
            {
                if (GlobalVariables.ProvisionListItems?.ScreenSettings?.All(x => x.Elevator?.Elevator_Enabled ?? false) ?? false)
                    AllSelectedElevator = true;
                else if (GlobalVariables.ProvisionListItems?.ScreenSettings?.All(x => x.Elevator?.Elevator_Enabled == false) ?? false)
                    AllSelectedElevator = false;
                else AllSelectedElevator = null;
            }
            finally
            {
                _allSelectedChanging = false;
            }
        }
        /// <summary>
        /// Called on load, on selection change, before an edit and after an edit commits, so both
        /// header checkboxes follow the rows.
        /// </summary>
        private void RecheckAllSelected()
        {
            Dhcp_RecheckAllSelected();
            Elevator_RecheckAllSelected();
        }



        /// <summary>
        /// Orders rows by the converted text of one address-like property, chosen by the column's
        /// SortMemberPath. The direction is applied by swapping the operands. An unknown member
        /// leaves both values empty, so every pair compares equal. The ordering is a culture-aware
        /// string comparison of the converted texts.
        /// </summary>
        public class IpAddressResultSort : IComparer
        {

            private ListSortDirection _direction;
            private string _sortMember;

            public IpAddressResultSort(ListSortDirection direction, string sortMember)
            {
                _direction = direction;
                _sortMember = sortMember;
            }

            public int Compare(object x, object y)
            {
                string ipValueX = string.Empty;
                string ipValueY = string.Empty;
                switch (_sortMember)
                {
                    case "Network.IP":
                        ipValueX = Helper.ToLongIpAddressString((x as ScreenLocalSettings).Network.IP.ToString());
                        ipValueY = Helper.ToLongIpAddressString((y as ScreenLocalSettings).Network.IP.ToString());
                        break;
                    case "Network.Mask":
                        ipValueX = Helper.ToLongIpAddressString((x as ScreenLocalSettings).Network.Mask.ToString());
                        ipValueY = Helper.ToLongIpAddressString((y as ScreenLocalSettings).Network.Mask.ToString());
                        break;
                    case "Network.Gateway":
                        ipValueX = Helper.ToLongIpAddressString((x as ScreenLocalSettings).Network.Gateway.ToString());
                        ipValueY = Helper.ToLongIpAddressString((y as ScreenLocalSettings).Network.Gateway.ToString());
                        break;
                    case "Network.DNS":
                        ipValueX = Helper.ToLongIpAddressString((x as ScreenLocalSettings).Network.DNS.ToString());
                        ipValueY = Helper.ToLongIpAddressString((y as ScreenLocalSettings).Network.DNS.ToString());
                        break;
                    case "SIP.Realm":
                        ipValueX = Helper.ToLongIpAddressString((x as ScreenLocalSettings).SIP.Realm.ToString());
                        ipValueY = Helper.ToLongIpAddressString((y as ScreenLocalSettings).SIP.Realm.ToString());
                        break;
                    case "SIP.StunServerIP":
                        ipValueX = Helper.ToLongIpAddressString((x as ScreenLocalSettings).SIP.StunServerIP.ToString());
                        ipValueY = Helper.ToLongIpAddressString((y as ScreenLocalSettings).SIP.StunServerIP.ToString());
                        break;
                }

                if (_direction == ListSortDirection.Ascending)
                {
                    return ipValueX.CompareTo(ipValueY);
                }
                else
                {
                    return ipValueY.CompareTo(ipValueX);
                }
            }

        }
    }
}
