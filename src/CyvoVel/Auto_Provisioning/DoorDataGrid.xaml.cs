/*
 * Shows the door-panel provisioning list in an editable WPF DataGrid and keeps its highlighting
 * and cell enabling in step with the shared list in
 * GlobalVariables.ProvisionListItems.DoorSettings. The menu, keyboard and drag handlers change
 * that list, and RefreshDataGrid then rebinds the grid to it. Rebinding, editing, sorting,
 * selecting and scrolling all lead into HighlightDuplicate. HighlightDuplicate flags duplicated
 * intercom addresses, IP addresses, MAC addresses and SIP usernames on the rows that have been
 * built, then calls SetDisableColumns and DisplayMissingDevices. SetDisableColumns normalises each
 * row's intercom values for its panel mode and greys out cells that the mode or DHCP makes unused.
 */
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
using System.Windows.Markup;
using System.Windows.Media;

namespace CyvoVel.Auto_Provisioning
{
    /// <summary>
    /// Interaction logic for DoorDataGrid.xaml
    /// </summary>
    public partial class DoorDataGrid : UserControl
    {
        /// <summary>
        /// Set to the most recently constructed instance, so other classes reach this grid through
        /// a static reference instead of through the visual tree.
        /// </summary>
        public static DoorDataGrid Current;
        /// <summary>
        /// Exposes the grid named in the XAML, and is assigned once in the constructor.
        /// </summary>
        public DataGrid DataGridObject { get; private set; }
        /// <summary>
        /// Each of these four properties builds a new array on every read, because the getter calls
        /// the matching Get method.
        /// </summary>
        public string[] DoorPanelModes => GetDoorPanelModes();
        public string[] GlobalPanelModes => GetGlobalPanelModes();
        public string[] CallTimeoutEnums => GetCallTimeoutEnums();
        public string[] RingTimeoutEnums => GetRingTimeoutEnums();

        public object SelectedItem { get; private set; }
        /// <summary>
        /// Holds a reference to the copied row, not a snapshot, so edits made to that row before
        /// pasting show up in the pasted copy.
        /// </summary>
        private object copiedData;
        /// <summary>
        /// Holds the text of a single copied cell, taken from selectedCell when Copy Cell is
        /// chosen.
        /// </summary>
        private string copiedCell;
        public object MenuItem { get; private set; }
        private DataGridRow selectedRow;
        /// <summary>
        /// Set by dgDeviceList_SelectedCellsChanged to the text of the current text cell, or to
        /// empty when the cell holds no TextBlock.
        /// </summary>
        private string selectedCell;

        /// <summary>
        /// True between BeginningEdit and CellEditEnding, and PreviewKeyDown uses it to choose
        /// between filtering keys and handling Delete.
        /// </summary>
        private bool isEditing = false;
        private bool isCopied = false;
        /// <summary>
        /// Re-entrancy guard for HighlightDuplicate, so that a call arriving while a pass is
        /// pending or running returns at once.
        /// </summary>
        private bool _isProcessing = false;
        public bool _IsDuplicateFields = false;
        public bool IsDuplicateFields
        {
            get { return _IsDuplicateFields; }
            // Calls AutoSetupWindow.CheckDuplicates only when the value actually changes, so
            // repeated true assignments within one pass don't call it again.
            private set
            {
                if (value != _IsDuplicateFields)
                {
                    _IsDuplicateFields = value;
                    AutoSetupWindow.Current.CheckDuplicates();
                }
            }
        }

        /// <summary>
        /// The code indexes dgDeviceList.Columns by these values and passes them to Helper.GetCell,
        /// so the order here has to match the order in which the columns are declared in the XAML.
        /// </summary>
        public enum ColumnPosition
        {
            Icon = 0,
            DeploymentProfileID = 1,
            Site = 2,
            Building = 3,
            Floor = 4,
            Room = 5,
            PanelIndex = 6,
            PanelMode = 7,
            GlobalPanelMode = 8,
            MacAddress = 9,
            Dhcp = 10,
            IpAddress = 11,
            Mask = 12,
            Gateway = 13,
            Dns = 14,
            EnableSip = 15,
            SipAddress = 16,
            SipRealm = 17,
            SipProxy = 18,
            StunIp = 19,
            StunPort = 20,
            SipUsername = 21,
            SipPassword = 22,
            CallTimeOut = 23,
            RingTimeOut = 24,
            SipFromId = 25
        }

        /// <summary>
        /// Current and DataGridObject are set right after InitializeComponent, because the handlers
        /// wired here reach the grid through them.
        /// </summary>
        public DoorDataGrid()
        {
            InitializeComponent();
            Current = this;
            DataGridObject = dgDeviceList;
            dgDeviceList.Sorting += SearchResults_Sorting;
            dgDeviceList.CellEditEnding += DgDeviceList_CellEditEnding;
            dgDeviceList.BeginningEdit += DgDeviceList_BeginningEdit;

            // ItemsSource raises no ordinary event when it changes, so a value-changed callback is
            // attached through its property descriptor. This makes every RefreshDataGrid, which
            // assigns ItemsSource twice, start a HighlightDuplicate pass; the second call returns
            // early because of _isProcessing.
            DependencyPropertyDescriptor dependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid));
            if (dependencyPropertyDescriptor != null)
            {
                dependencyPropertyDescriptor.AddValueChanged(dgDeviceList, dgDeviceList_ItemsSourcePropertyChanged);
            }
        }

        /// <summary>
        /// Returns the descriptions of the GlobalPanelEnum members, in the order Enum.GetNames
        /// gives the names, so the grid's dropdown shows friendly text instead of member names.
        /// </summary>
        public string[] GetGlobalPanelModes()
        {
            var names = Enum.GetNames(typeof(PanelIntercomSettings.GlobalPanelEnum));
            for (int i = 0; i < names.Length; i++)
            {
                var description = Helper.GetEnumDescription((PanelIntercomSettings.GlobalPanelEnum)Enum.Parse(typeof(PanelIntercomSettings.GlobalPanelEnum), names[i]));
                names[i] = description;
            }
            return names;
        }

        /// <summary>
        /// Unlike the other lists, this one keeps the raw PanelType member names without looking up
        /// descriptions.
        /// </summary>
        public string[] GetDoorPanelModes()
        {
            return Enum.GetNames(typeof(ObviFen.DnakeHeartbeat.PanelType));
        }

        /// <summary>
        /// Returns the descriptions of the CallTimeOut values, built by parsing each name back into
        /// the enum and passing it to Helper.GetEnumDescription.
        /// </summary>
        string[] GetCallTimeoutEnums()
        {
            var names = Enum.GetNames(typeof(CallTimeOut));
            for (int i = 0; i < names.Length; i++)
            {
                var description = Helper.GetEnumDescription((CallTimeOut)Enum.Parse(typeof(CallTimeOut), names[i]));
                names[i] = description;
            }
            return names;
        }

        string[] GetRingTimeoutEnums()
        {
            var names = Enum.GetNames(typeof(RingTimeOut));
            for (int i = 0; i < names.Length; i++)
            {
                var description = Helper.GetEnumDescription((RingTimeOut)Enum.Parse(typeof(RingTimeOut), names[i]));
                names[i] = description;
            }
            return names;
        }

        /// <summary>
        /// Fires whenever ItemsSource is replaced, so duplicate flags are rebuilt against the new
        /// rows.
        /// </summary>
        private void dgDeviceList_ItemsSourcePropertyChanged(object sender, EventArgs e)
        {
            HighlightDuplicate();
        }

        private void DgDeviceList_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            isEditing = true;
        }

        /// <summary>
        /// Clearing isEditing here lets PreviewKeyDown treat Delete as a row delete again.
        /// Highlighting is rerun so that an edited value is checked against the other rows.
        /// </summary>
        private void DgDeviceList_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            isEditing = false;
            DoorPanelView.Current.LoadDockedSearch(true);
            HighlightDuplicate();
        }

        /// <summary>
        /// Duplicate highlighting runs before the sort, and again later through other triggers,
        /// because the highlights are attached to the row containers.
        /// </summary>
        private void SearchResults_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                HighlightDuplicate();

                var column = e.Column as DataGridColumn;
                // Only the six address-style columns get a custom sort. Every other column returns
                // here and keeps the DataGrid's default sorting.
                if (column.SortMemberPath != "Network.IP" &&
                    column.SortMemberPath != "Network.Mask" &&
                    column.SortMemberPath != "Network.Gateway" &&
                    column.SortMemberPath != "Network.DNS" &&
                    column.SortMemberPath != "SIP.Realm" &&
                    column.SortMemberPath != "SIP.StunServerIP")
                    return;

                System.Collections.IComparer comparer = null;
                // Handled stops the default sort, so the custom comparer set below is the only
                // ordering applied.
                e.Handled = true;
                // Any direction other than Ascending becomes Ascending. An unsorted column
                // therefore sorts ascending on its first click and then alternates with each
                // click.
                ListSortDirection _direction = (column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                column.SortDirection = _direction;

                // The cast assumes the default view of the bound List is a ListCollectionView,
                // which is the view type that offers CustomSort.
                ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(dgDeviceList.ItemsSource);
                comparer = new IpAddressResultSort(_direction, column.SortMemberPath);
                lcv.CustomSort = comparer;
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Error: " + Ex.Message);
            }
        }

        /// <summary>
        /// SelectedItem follows the grid's current item only when that item is a DoorLocalSettings.
        /// Anything else, such as the new-item placeholder, clears it.
        /// </summary>
        private void dgDeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgDeviceList.CurrentItem != null && dgDeviceList.CurrentItem is DoorLocalSettings)
            {
                SelectedItem = (dgDeviceList.CurrentItem as DoorLocalSettings);
                HighlightDuplicate();
            }
            else
            {
                SelectedItem = null;
            }
        }

        /// <summary>
        /// Menu items are enabled each time a row's menu opens, because DataGrid_ContextMenuClosing
        /// disables them all again.
        /// </summary>
        private void DataGridRow_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            selectedRow = (sender as DataGridRow);
            if (selectedRow != null)
            {
                menuInsert.IsEnabled = dgDeviceList.SelectedIndex > -1;
                // Row-level actions need the current item to be the same object as SelectedItem,
                // which dgDeviceList_SelectionChanged keeps in step.
                if (dgDeviceList.CurrentItem != null && dgDeviceList.CurrentItem is DoorLocalSettings && SelectedItem == (dgDeviceList.CurrentItem as DoorLocalSettings))
                {
                    menuDelete.IsEnabled = true;
                    menuCopy.IsEnabled = true;
                    menuProvisionDevice.IsEnabled = true;

                    // Copy Cell needs a text cell to be selected, and Paste Cell needs a copied
                    // value as well as a selected text cell to receive it.
                    menuCopyCell.IsEnabled = !string.IsNullOrEmpty(selectedCell);
                    menuPasteCell.IsEnabled = !string.IsNullOrEmpty(copiedCell) && menuCopyCell.IsEnabled;
                }
                else
                {
                    menuDelete.IsEnabled = false;
                    menuCopy.IsEnabled = false;
                    menuProvisionDevice.IsEnabled = false;

                    menuCopyCell.IsEnabled = false;
                    menuPasteCell.IsEnabled = false;
                }
                // Paste depends only on an earlier row copy, so it is enabled even when the
                // current item isn't the selected row.
                menuPaste.IsEnabled = isCopied && copiedData != null;
            }
            else
            {
                menuInsert.IsEnabled = false;
                menuPaste.IsEnabled = false;
                menuDelete.IsEnabled = false;
                menuCopy.IsEnabled = false;
                menuProvisionDevice.IsEnabled = false;

                menuCopyCell.IsEnabled = false;
                menuPasteCell.IsEnabled = false;
            }
        }

        /// <summary>
        /// Disabling every item on close means nothing can be enabled unless the row-menu opening
        /// handler has just run.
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
        }

        /// <summary>
        /// Dropping a discovered device onto a row replaces only that row's MAC. Highlighting is
        /// rerun because the new MAC may clash with another row or clear the unassigned-MAC marker.
        /// </summary>
        private void DataGridRow_Drop(object sender, DragEventArgs e)
        {
            DataGridRow row = (sender as DataGridRow);
            // The drag source must put the device under the custom format name "Object". Data of
            // any other type is ignored.
            object mac = e.Data.GetData("Object");
            if (mac != null && mac as ObviFen.DnakeHeartbeat.Device != null)
            {
                DoorLocalSettings item = (DoorLocalSettings)row.Item;
                item.Network.MAC = (mac as ObviFen.DnakeHeartbeat.Device).MAC;

                HighlightDuplicate();
            }
        }

        /// <summary>
        /// Sorts the shared list in place of the grid view, shows a loading overlay while it works,
        /// and optionally saves the configuration once the list has been reordered.
        /// </summary>
        public async void AutoSortView(bool save = true)
        {
            AutoSetupWindow.Current.ShowLoading("Sorting...");

            RefreshDataGrid();

            // OrderBy and ThenBy are stable sorts, so rows with equal Site, Building, Floor, Room
            // and PanelIndex keep their current relative order. For example, panel indexes 2 and 1
            // in the same room come out as 1, 2.
            var orderedList = GlobalVariables.ProvisionListItems.DoorSettings
                .OrderBy(x => x.Intercom.Site)
                .ThenBy(x => x.Intercom.Building)
                .ThenBy(x => x.Intercom.Floor)
                .ThenBy(x => x.Intercom.Room)
                .ThenBy(x => x.Intercom.PanelIndex);

            var newOrderedList = orderedList.ToList();
            // ToList always creates a new List, so the shared DoorSettings property ends up
            // pointing at a new list object.
            if (newOrderedList != GlobalVariables.ProvisionListItems.DoorSettings)
                GlobalVariables.ProvisionListItems.DoorSettings = newOrderedList;

            RefreshDataGrid();
            if (save)
                await AutoSetupWindow.Current.SaveConfigurations(false, false);
            AutoSetupWindow.Current.HideLoading();
            HighlightDuplicate();
        }

        /// <summary>
        /// The new row is appended to the shared list and the grid is rebound. Highlighting and the
        /// docked search update only when the default view reports CanSort.
        /// </summary>
        public void AddRow(DoorLocalSettings config)
        {
            GlobalVariables.ProvisionListItems.DoorSettings.Add(config);
            RefreshDataGrid();
            ICollectionView cvTasks = CollectionViewSource.GetDefaultView(dgDeviceList.ItemsSource);
            if (cvTasks != null)
            {
                if (cvTasks.CanSort == true)
                {
                    cvTasks.Refresh();
                    HighlightDuplicate();
                    DoorPanelView.Current.LoadDockedSearch(true);
                }
            }
        }

        public async void DeleteRow()
        {
            var SelectedItems = dgDeviceList.SelectedItems;

            // With more than one selected row, every selected row is removed after a single
            // confirmation. Otherwise only SelectedItem is removed.
            if (SelectedItems != null && SelectedItems.Count > 1)
            {
                var result = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Delete Rows", "Selecting this option will remove the selected rows.\rAre you sure you would like to continue?", MessageBoxButton.YesNo);
                if (result == true)
                {
                    // Items are removed from the shared list, not from the grid's selection, so
                    // the SelectedItems collection being looped over doesn't change until
                    // RefreshDataGrid runs.
                    foreach (DoorLocalSettings item in SelectedItems)
                    {
                        GlobalVariables.ProvisionListItems.DoorSettings.Remove((item));
                    }
                    RefreshDataGrid();
                    ICollectionView cvTasks = CollectionViewSource.GetDefaultView(dgDeviceList.ItemsSource);
                    if (cvTasks != null)
                    {
                        if (cvTasks.CanSort == true)
                        {
                            cvTasks.Refresh();
                            HighlightDuplicate();
                            DoorPanelView.Current.LoadDockedSearch(true);
                        }
                    }
                }
            }
            else
            {
                // SelectedItem is cleared after removal so that later copy, delete or provision
                // actions don't act on a row that is no longer in the list.
                if (SelectedItem != null)
                {
                    var result = await AutoSetupWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Delete Row", "Selecting this option will remove the current selected row.\rAre you sure you would like to continue?", MessageBoxButton.YesNo);
                    if (result == true)
                    {
                        GlobalVariables.ProvisionListItems.DoorSettings.Remove((SelectedItem as DoorLocalSettings));

                        SelectedItem = null;
                        RefreshDataGrid();
                        ICollectionView cvTasks = CollectionViewSource.GetDefaultView(dgDeviceList.ItemsSource);
                        if (cvTasks != null)
                        {
                            if (cvTasks.CanSort == true)
                            {
                                cvTasks.Refresh();
                                HighlightDuplicate();
                                DoorPanelView.Current.LoadDockedSearch(true);
                            }
                        }
                    }
                }
            }
        }

        private void menuAdd_Click(object sender, RoutedEventArgs e)
        {
            AddRow(new DoorLocalSettings());
        }

        private void menuDelete_Click(object sender, RoutedEventArgs e)
        {
            DeleteRow();
        }

        /// <summary>
        /// Stores a reference to the selected row and sets isCopied. Both are reset first, so
        /// choosing Copy with nothing selected clears any earlier copy.
        /// </summary>
        public void menuCopy_Click(object sender, RoutedEventArgs e)
        {
            isCopied = false;
            copiedData = null;
            if (SelectedItem != null)
            {
                copiedData = SelectedItem;
                isCopied = true;
            }
        }

        /// <summary>
        /// Setting ItemsSource to null first forces the grid to rebind, even when the same List
        /// instance is assigned again after items were added, removed or inserted.
        /// </summary>
        public void RefreshDataGrid()
        {
            dgDeviceList.ItemsSource = null;
            dgDeviceList.ItemsSource = GlobalVariables.ProvisionListItems.DoorSettings;
            dgDeviceList.Items.Refresh();
            dgDeviceList.UpdateLayout();
        }

        /// <summary>
        /// Sets IsMissing on every row in the shared list, not just on rows that are built, from
        /// the current device discovery results.
        /// </summary>
        private void DisplayMissingDevices()
        {
            foreach (DoorLocalSettings dp in GlobalVariables.ProvisionListItems.DoorSettings)
            {
                // A row is missing only when discovery has found at least one device and none of
                // the discovered devices has the row's MAC and a non-empty firmware string. With a
                // null or empty discovery list, every row is marked as not missing.
                if ((AutoSetupWindow.Current.searchDevices.DeviceDiscovery != null && AutoSetupWindow.Current.searchDevices.DeviceDiscovery.Count > 0)
                   && AutoSetupWindow.Current.searchDevices.DeviceDiscovery.FirstOrDefault(x => x.MAC == dp.Network.MAC && !string.IsNullOrEmpty(x.Firmware)) == null)
                {
                    dp.IsMissing = true;
                }
                else
                {
                    dp.IsMissing = false;
                }
            }
        }

        /// <summary>
        /// async void lets event handlers call this method directly. The 50 ms delay together with
        /// the _isProcessing guard folds a burst of triggers, such as scrolling or rebinding, into
        /// a single pass that runs after the grid has settled.
        /// </summary>
        public async void HighlightDuplicate()
        {
            if (StaticVariables.DesignTime)
                return;

            // A call made while a pass is pending or running is dropped instead of queued.
            if (_isProcessing)
            {
                return;
            }
            _isProcessing = true;
            await Task.Delay(50);

            // Reset to false at the start of each pass. Through the setter, this and any later
            // true assignment notify AutoSetupWindow whenever the value changes.
            IsDuplicateFields = false;
            var rowList = new List<DataGridRow>();
            // ContainerFromIndex returns null for rows the virtualising grid hasn't built, so only
            // on-screen rows are reset and checked. DgDeviceList_ScrollChanged reruns this pass as
            // new rows come into view.
            for (int i = 0; i < dgDeviceList.Items.Count; i++)
            {
                // Each built row starts with no border, a 10-unit left margin and an empty
                // DuplicatedFields list, so flags left over from the previous pass are cleared.
                DataGridRow row = (DataGridRow)dgDeviceList.ItemContainerGenerator.ContainerFromIndex(i);
                if (row != null)
                {
                    row.BorderBrush = null;
                    row.BorderThickness = new Thickness(0);
                    row.Margin = new Thickness(10, 0, 0, 0);

                    (row.Item as DoorLocalSettings).IsDuplicated = false;
                    (row.Item as DoorLocalSettings).DuplicatedFields = new List<string>();

                    rowList.Add(row);
                }
            }
            // Duplicates are found across the whole shared list, but only built rows can show
            // them, because FlagDuplicateCell looks rows up in rowList.
            if (GlobalVariables.ProvisionListItems.DoorSettings.Count > 0 && rowList.Count > 0)
            {
                // COLUMNS FOR DUPLICATES
                for (int i = 0; i < dgDeviceList.Columns.Count; i++)
                {
                    DataGridColumn column = dgDeviceList.Columns[i];
                    if (column is DataGridTextColumn)
                    {
                        var columnName = column.Header;

                        // Columns are matched by header text, so renaming a header in the XAML
                        // stops that column from being checked.
                        switch (columnName as string)
                        {
                            // Site, Building, Floor and Room share one test on the full intercom
                            // address. When two rows clash, all four of these cells are flagged on
                            // both rows.
                            case "Site":
                                FlagDuplicateCell(rowList, column, IntercomDuplicateList(GlobalVariables.ProvisionListItems.DoorSettings));
                                break;
                            case "Building":
                                FlagDuplicateCell(rowList, column, IntercomDuplicateList(GlobalVariables.ProvisionListItems.DoorSettings));
                                break;
                            case "Floor":
                                FlagDuplicateCell(rowList, column, IntercomDuplicateList(GlobalVariables.ProvisionListItems.DoorSettings));
                                break;
                            case "Room":
                                FlagDuplicateCell(rowList, column, IntercomDuplicateList(GlobalVariables.ProvisionListItems.DoorSettings));
                                break;
                            case "IP Address":
                                FlagDuplicateCell(rowList, column, IpDuplicateList(GlobalVariables.ProvisionListItems.DoorSettings));
                                break;
                            case "MAC Address":
                                FlagDuplicateCell(rowList, column, MacDuplicateList(GlobalVariables.ProvisionListItems.DoorSettings));
                                break;
                            case "SIP Username":
                                FlagDuplicateCell(rowList, column, SipDuplicateList(GlobalVariables.ProvisionListItems.DoorSettings));
                                break;
                        }
                    }
                }
            }
            // This second loop runs after the duplicate flags are set, so the orange
            // unassigned-MAC border replaces a red duplicate border on the same row.
            foreach (DataGridRow row in rowList)
            {
                bool highlightNetworkRow = false;
                DataGridCell macCell = Helper.GetCell(dgDeviceList, row, (int)ColumnPosition.MacAddress);
                if (macCell != null)
                {
                    // This all-zero string is the placeholder for a MAC that hasn't been assigned.
                    // The same string is excluded in MacDuplicateList, so rows that share the
                    // placeholder aren't reported as duplicates.
                    if ((row.Item as DoorLocalSettings).Network.MAC == "00:00:00:00:00:00")
                    {
                        macCell.ToolTip = "MAC Not Assigned";
                        highlightNetworkRow = true;
                        // With a horizontal angle of 0, the stops at 0.04 to 0.05 and 0.95 to 0.96
                        // leave roughly a 4% transparent strip at each edge, with solid colour
                        // across the middle 90% of the cell.
                        macCell.Background = new LinearGradientBrush(new GradientStopCollection() {
                                                                new GradientStop(Color.FromArgb(0x00, 0x00, 0x00, 0x00), 0.04),
                                                                new GradientStop(Colors.Orange, 0.05),
                                                                new GradientStop(Colors.Orange, 0.95),
                                                                new GradientStop(Color.FromArgb(0x00, 0x00, 0x00, 0x00), 0.96), }, 0);
                    }
                    else
                    {
                        macCell.ClearValue(ToolTipProperty);
                    }
                }
                try
                {
                    // Covers the IpAddress, Mask, Gateway and Dns columns, indexes 11 to 14.
                    for (int i = (int)ColumnPosition.IpAddress; i <= (int)ColumnPosition.Dns; i++)
                    {
                        DataGridColumn column = dgDeviceList.Columns[i];
                        if ((row.Item as DoorLocalSettings).Network.DHCP_Enabled)
                        {
                            // Disable network fields to Inactive State
                            if (dgDeviceList.Columns[i].Visibility == Visibility.Visible) Helper.GetCell(dgDeviceList, row, i).IsEnabled = false;

                            // Mask, Gateway and Dns are cleared by passing an empty duplicate
                            // list, which only resets their background and tooltip. The IP column
                            // is left alone because it holds the IP duplicate flag set above.
                            if (i > (int)ColumnPosition.IpAddress && i <= (int)ColumnPosition.Dns)
                            {
                                FlagDuplicateCell(new List<DataGridRow> { row }, column, new List<DoorLocalSettings>());
                            }
                        }
                        else
                        {
                            if (i > (int)ColumnPosition.IpAddress && i <= (int)ColumnPosition.Dns)
                            {
                                FlagDuplicateCell(new List<DataGridRow> { row }, column, new List<DoorLocalSettings>());
                            }
                            // Enable network fields to Active State
                            if (dgDeviceList.Columns[i].Visibility == Visibility.Visible) Helper.GetCell(dgDeviceList, row, i).IsEnabled = true;

                            DataGridCell networkCell = Helper.GetCell(dgDeviceList, row, i);
                            bool highlightNetworkCell = false;
                            if (highlightNetworkCell)
                            {
                                if (networkCell != null)
                                    networkCell.Background = new LinearGradientBrush(new GradientStopCollection() {
                                        new GradientStop(Color.FromArgb(0x00, 0x00, 0x00, 0x00), 0.04),
                                        new GradientStop(Colors.Orange, 0.05),
                                        new GradientStop(Colors.Orange, 0.95),
                                        new GradientStop(Color.FromArgb(0x00, 0x00, 0x00, 0x00), 0.96), }, 0);
                            }
                        }
                    }

                    // A row with an unassigned MAC gets a 10-unit orange left border, and its
                    // margin is moved into the border, which keeps it aligned with rows that have
                    // a plain 10-unit left margin.
                    if (highlightNetworkRow)
                    {
                        row.BorderBrush = new SolidColorBrush(Colors.Orange);
                        row.BorderThickness = new Thickness(10, 2, 0, 2);
                        row.Margin = new Thickness(0, 2, 0, 2);
                    }
                }
                catch (Exception)
                {
                }
            }
            // SetDisableColumns runs after detection, so any intercom value it normalises is
            // compared for duplicates on the next pass.
            SetDisableColumns();
            _isProcessing = false;
            DisplayMissingDevices();
            DoorPanelView.Current.LoadDockedSearch(false);
        }

        /// <summary>
        /// Returns static-IP rows that share their IP with another static row, or with a static
        /// screen in ScreenSettings. A row that matches both ways is added twice.
        /// </summary>
        private IEnumerable<DoorLocalSettings> IpDuplicateList(List<DoorLocalSettings> rows)
        {
            var duplicateDataRowList = new List<DoorLocalSettings>();
            // Grouping on DHCP_Enabled as well as IP keeps DHCP rows apart from static ones. For
            // example, two static rows with the same IP are flagged, while a DHCP row holding that
            // IP ends up in a separate group and is dropped by the Where filter anyway.
            var dups = rows
                    .GroupBy(s => new { s.Network.DHCP_Enabled, s.Network.IP })
                    .Where(g => g.Count() > 1)
                    .SelectMany(g => g.Where(y => y.Network.DHCP_Enabled == false));
            duplicateDataRowList.AddRange(dups);
            // Against the screens too; DHCP rows hold no address of their own, so they are left out.
            foreach (var dp in rows.Where(x => !x.Network.DHCP_Enabled))
            {
                if (GlobalVariables.ProvisionListItems.ScreenSettings.Any(sc => !sc.Network.DHCP_Enabled && sc.Network.IP == dp.Network.IP))
                {
                    duplicateDataRowList.Add(dp);
                }
            }
            return duplicateDataRowList;
        }

        /// <summary>
        /// Rows clash only when Site, Building, Floor, Room, PanelIndex and PanelMode are all
        /// equal. Two Local panels at 1/1/1/1 with panel index 1 clash, but changing one of them to
        /// panel index 2 clears both.
        /// </summary>
        private IEnumerable<DoorLocalSettings> IntercomDuplicateList(List<DoorLocalSettings> rows)
        {
            var dups = rows
                .GroupBy(s => new { s.Intercom.Site, s.Intercom.Building, s.Intercom.Floor, s.Intercom.Room, s.Intercom.PanelIndex, s.Intercom.PanelMode })
                .Where(g => g.Count() > 1)
                .SelectMany(g => g);
            return dups;
        }

        /// <summary>
        /// Only rows with SIP enabled can be reported, so disabled rows may share a username,
        /// including an empty one, without being flagged.
        /// </summary>
        private IEnumerable<DoorLocalSettings> SipDuplicateList(List<DoorLocalSettings> rows)
        {
            var dups = rows
                .GroupBy(s => new { s.SIP.Sip_Enabled, s.SIP.SipUsername})
                .Where(g => g.Count() > 1)
                .SelectMany(g => g.Where(y => y.SIP.Sip_Enabled == true));
            return dups;
        }

        /// <summary>
        /// Every member of a MAC group with more than one row is returned, apart from rows that
        /// hold the all-zero placeholder.
        /// </summary>
        private IEnumerable<DoorLocalSettings> MacDuplicateList(List<DoorLocalSettings> rows)
        {
            var dups = rows
                    .GroupBy(s => new { s.Network.MAC })
                    .Where(g => g.Count() > 1)
                    .SelectMany(g => g)
                .Where(j => j.Network.MAC != "00:00:00:00:00:00");
            return dups;
        }

        private IEnumerable<DoorLocalSettings> DefaultDuplicateList(List<DoorLocalSettings> rows, DataGridColumn column)
        {
            var dups = rows
                    .GroupBy(x => ((column.GetCellContent(x) as TextBlock).Text) as string)
                    .Where(g => g.Count() > 1)
                    .SelectMany(g => g);
            return dups;
        }

        /// <summary>
        /// Clears the background and tooltip of the column's cell in each given row, then marks the
        /// cells of the given duplicate items. It also records the column header in each item's
        /// DuplicatedFields and gives the row a thick left border. Null colour and tooltip
        /// arguments fall back to the defaults below.
        /// </summary>
        private void FlagDuplicateCell(
            List<DataGridRow> rows,
            DataGridColumn column,
            IEnumerable<DoorLocalSettings> duplicates,
            Color? borderColour = null,
            LinearGradientBrush bgColour = null,
            string tooltip = null)
        {
            try
            {
                // A collapsed column has no cells to style, so it is shown for the length of this
                // call. It is collapsed again at the end when it wasn't Visible at the start.
                var isHidden = column.Visibility;
                if (column.Visibility != Visibility.Visible)
                {
                    column.Visibility = Visibility.Visible;
                }
                // Reseting flagged rows and cells
                foreach (DataGridRow row in rows)
                {
                    // Cells are found by the column's DisplayIndex, so this still works after the
                    // user drags columns into a new order.
                    DataGridCell cell = Helper.GetCell(dgDeviceList, row, column.DisplayIndex);
                    if (cell != null)
                    {
                        cell.ClearValue(DataGridCell.BackgroundProperty);
                        cell.ClearValue(DataGridCell.ToolTipProperty);
                    }
                }
                // IsDuplicateFields becomes true whenever the list is non-empty, even when none of
                // the duplicate rows is currently built and shown.
                foreach (DoorLocalSettings dp in duplicates)
                {
                    IsDuplicateFields = true;
                    // Rows are matched to items by reference, so only an item that is itself bound
                    // to one of the given rows can be styled.
                    DataGridRow dupRow = rows.Find(x => x.Item as DoorLocalSettings == dp);
                    if (dupRow != null)
                    {
                        DataGridCell cell = Helper.GetCell(dgDeviceList, dupRow, column.DisplayIndex);

                        if (cell != null)
                        {
                            if (!string.IsNullOrEmpty(tooltip))
                            {
                                cell.ToolTip = tooltip;
                            }

                            (cell.DataContext as DoorLocalSettings).IsDuplicated = true;
                            (cell.DataContext as DoorLocalSettings).DuplicatedFields.Add(column.Header.ToString());

                            // With no colour given, the row gets the default red border. The
                            // border and margin mirror the orange marker used for unassigned MACs.
                            if (borderColour == null)
                            {
                                dupRow.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 0xCF, 0x10, 0x2F)); 
                            }
                            else
                            {
                                dupRow.BorderBrush = new SolidColorBrush((Color)borderColour);
                            }
                            dupRow.BorderThickness = new Thickness(10, 2, 0, 2);
                            dupRow.Margin = new Thickness(0, 2, 0, 2);
                            if (bgColour == null)
                            {
                                cell.Background = new LinearGradientBrush(new GradientStopCollection() {
                                    new GradientStop(Color.FromArgb(0x00, 0x00, 0x00, 0x00), 0.04),
                                    new GradientStop(Color.FromArgb(0xFF, 0xE3, 0x33, 0x27), 0.05),
                                    new GradientStop(Color.FromArgb(0xFF, 0xE3, 0x33, 0x27), 0.95),
                                    new GradientStop(Color.FromArgb(0x00, 0x00, 0x00, 0x00), 0.96), }, 0);
                            }
                            else
                            {
                                cell.Background = bgColour;
                            }
                        }
                    }
                }
                // Any column that wasn't Visible when the call started ends up Collapsed,
                // including one that was Hidden.
                if (isHidden != Visibility.Visible)
                {
                    column.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
            }
        }

        private void menuInsert_Click(object sender, RoutedEventArgs e)
        {
            if (dgDeviceList.SelectedIndex > -1)
            {
                // Inserting at the selected item's index puts the blank row above the selection
                // and moves the selected row down by one.
                GlobalVariables.ProvisionListItems.DoorSettings.Insert(GlobalVariables.ProvisionListItems.DoorSettings.IndexOf((DoorLocalSettings)dgDeviceList.SelectedItem), new DoorLocalSettings());
                RefreshDataGrid();
            }
        }

        /// <summary>
        /// Only the text captured by dgDeviceList_SelectedCellsChanged can be copied, so combo-box
        /// and check-box cells never give a value to copy.
        /// </summary>
        private void menuCopyCell_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(selectedCell)) copiedCell = selectedCell;
        }

        /// <summary>
        /// The copied text is typed into the cell's editor and committed, so it reaches the row's
        /// item through the column's binding, as a user's edit does.
        /// </summary>
        private void menuPasteCell_Click(object sender, RoutedEventArgs e)
        {
            // The target must also be a plain text cell, because GetCellContent has to return a
            // TextBlock before editing starts and a TextBox once it has started.
            if (!string.IsNullOrEmpty(copiedCell))
            {
                DataGridCellInfo currentCell = dgDeviceList.CurrentCell;
                FrameworkElement cellContent = currentCell.Column.GetCellContent(currentCell.Item);
                if (cellContent != null && cellContent as TextBlock !=  null)
                {
                    // BeginEdit swaps the cell's TextBlock for a TextBox, which is why the content
                    // is fetched a second time below.
                    dgDeviceList.BeginEdit();
                    if (currentCell.Column.GetCellContent(currentCell.Item) is TextBox editor)
                    {
                        editor.Text = copiedCell;
                        // Committing the row raises CellEditEnding, which clears isEditing and
                        // reruns duplicate highlighting.
                        dgDeviceList.CommitEdit(DataGridEditingUnit.Row, true);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a copy to the end of the list. It is built field by field, so later edits to the
        /// source row don't affect it, although the duplicated MAC, IP and intercom address will be
        /// flagged as duplicates.
        /// </summary>
        public void menuPaste_Click(object sender, RoutedEventArgs e)
        {
            if (isCopied && copiedData != null)
            {
                var item = copiedData as DoorLocalSettings;
                // Only the properties listed here are carried over. Any other settings on
                // DoorLocalSettings or its parts start from their constructor defaults.
                var newConfig = new DoorLocalSettings()
                {
                    Intercom = new PanelIntercomSettings()
                    {
                        Building = item.Intercom.Building,
                        PanelIndex = item.Intercom.PanelIndex,
                        GlobalPanelMode = item.Intercom.GlobalPanelMode,
                        Floor = item.Intercom.Floor,
                        Room = item.Intercom.Room,
                        Site = item.Intercom.Site,
                        PanelMode = item.Intercom.PanelMode,
                    },
                    Network = new NetworkSettings()
                    {
                        DHCP_Enabled = item.Network.DHCP_Enabled,
                        DNS = item.Network.DNS,
                        Gateway = item.Network.Gateway,
                        IP = item.Network.IP,
                        MAC = item.Network.MAC,
                        Mask = item.Network.Mask
                    },
                    SIP = new PanelSipSettings()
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
                        RingTimeout = item.SIP.RingTimeout 
                    },
                };
                // RefreshDataGrid reassigns ItemsSource, which starts the highlight pass through
                // the ItemsSource callback.
                GlobalVariables.ProvisionListItems.DoorSettings.Add(newConfig);
                RefreshDataGrid();
            }
        }

        /// <summary>
        /// Behaves like menuPaste_Click, except that the copy is inserted above the selected row
        /// and nothing happens when no row is selected.
        /// </summary>
        private void menuPasteHere_Click(object sender, RoutedEventArgs e)
        {
            if (dgDeviceList.SelectedIndex > -1)
            {
                if (isCopied && copiedData != null)
                {
                    var item = copiedData as DoorLocalSettings;
                    var newConfig = new DoorLocalSettings()
                    {
                        Intercom = new PanelIntercomSettings()
                        {
                            Building = item.Intercom.Building,
                            Floor = item.Intercom.Floor,
                            Room = item.Intercom.Room,
                            Site = item.Intercom.Site,
                            PanelMode = item.Intercom.PanelMode,
                            PanelIndex = item.Intercom.PanelIndex,
                            GlobalPanelMode = item.Intercom.GlobalPanelMode,
                        },
                        Network = new NetworkSettings()
                        {
                            DHCP_Enabled = item.Network.DHCP_Enabled,
                            DNS = item.Network.DNS,
                            Gateway = item.Network.Gateway,
                            IP = item.Network.IP,
                            MAC = item.Network.MAC,
                            Mask = item.Network.Mask
                        },
                        SIP = new PanelSipSettings()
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
                            RingTimeout = item.SIP.RingTimeout
                        },
                    };
                    GlobalVariables.ProvisionListItems.DoorSettings.Insert(GlobalVariables.ProvisionListItems.DoorSettings.IndexOf((DoorLocalSettings)dgDeviceList.SelectedItem), newConfig);
                    RefreshDataGrid();
                }
            }
        }

        /// <summary>
        /// Indexes 1 for the deployment profile column, so its position must stay fixed in the
        /// XAML.
        /// </summary>
        public void DeploymentColumnVisibility(Visibility visibility)
        {
            dgDeviceList.Columns[(int)ColumnPosition.DeploymentProfileID].Visibility = visibility;
        }

        /// <summary>
        /// Covers Dhcp through Dns, indexes 10 to 14, which is five columns.
        /// </summary>
        public void NetworkColumnsVisibility(Visibility visibility)
        {
            for (int i = (int)ColumnPosition.Dhcp; i <= (int)ColumnPosition.Dns; i++)
            {
                dgDeviceList.Columns[i].Visibility = visibility;
            }
        }

        /// <summary>
        /// Covers EnableSip through SipFromId, indexes 15 to 25, which is eleven columns.
        /// </summary>
        public void SipColumnsVisibility(Visibility visibility)
        {
            for (int i = (int)ColumnPosition.EnableSip; i <= (int)ColumnPosition.SipFromId; i++)
            {
                dgDeviceList.Columns[i].Visibility = visibility;
            }
        }

        /// <summary>
        /// Records the display text of the current cell for Copy Cell. Any failure, such as having
        /// no current column, leaves selectedCell empty.
        /// </summary>
        private void dgDeviceList_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            selectedCell = string.Empty;
            try
            {
                DataGridCellInfo currentCell = (sender as DataGrid).CurrentCell;
                if ((sender as DataGrid).SelectedIndex > -1)
                {
                    // The column comes from the current cell, but the row comes from
                    // SelectedIndex, which is the first selected row when more than one is
                    // selected.
                    FrameworkElement cellContent = (sender as DataGrid).Columns[(sender as DataGrid).CurrentColumn.DisplayIndex].GetCellContent((sender as DataGrid).Items[(sender as DataGrid).SelectedIndex]);
                    if (cellContent != null && cellContent as TextBlock != null)
                    {
                        selectedCell = (cellContent as TextBlock).Text;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pushes only the single selected row to its device, through AutoSetupWindow's PushConfig
        /// with PushType.Single.
        /// </summary>
        private async void menuProvisionDevice_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItem != null)
                await AutoSetupWindow.Current.PushConfig(AutoSetupWindow.PushType.Single, new DoorLocalSettings[] { SelectedItem as DoorLocalSettings });
        }

        /// <summary>
        /// While a cell is being edited, address-style columns accept only certain keys. Outside
        /// editing, the Delete key deletes rows instead.
        /// </summary>
        private void dgDeviceList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(isEditing)
            {
                var column = dgDeviceList.CurrentCell.Column;
                if (column.SortMemberPath == "Network.IP" ||
                    column.SortMemberPath == "Network.Mask" ||
                    column.SortMemberPath == "Network.Gateway" ||
                    column.SortMemberPath == "Network.DNS" ||
                    column.SortMemberPath == "SIP.Realm" ||
                    column.SortMemberPath == "SIP.StunServerIP")
                {
                    // Allows digits, numpad digits, the period and decimal keys, Delete,
                    // Backspace, Left, Right, Enter, Escape and Ctrl+A. Every other key, including
                    // Tab, Home, End and letters, is swallowed by setting Handled.
                    if  (!(e.Key >= Key.D0 && e.Key <= Key.D9) && 
                        !(e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) && 
                        !(e.Key >= Key.OemPeriod && e.Key <= Key.OemPeriod) && 
                        !(e.Key >= Key.Decimal && e.Key <= Key.Decimal) && 
                        !(e.Key >= Key.Delete && e.Key <= Key.Delete) && 
                        !(e.Key >= Key.Back && e.Key <= Key.Back) && 
                        !(e.Key >= Key.Left && e.Key <= Key.Left) && 
                        !(e.Key >= Key.Right && e.Key <= Key.Right) &&
                        !(e.Key >= Key.Enter && e.Key <= Key.Enter) &&
                        !(e.Key >= Key.Escape && e.Key <= Key.Escape) &&
                        !(e.Key >= Key.A && e.Key <= Key.A && Keyboard.Modifiers == ModifierKeys.Control))

                    {
                        e.Handled = true;
                    }
                }
            }
            else if(e.Key == Key.Delete)
            {
                // Delete removes rows only when the selected row isn't in edit mode. Any
                // exception, for example from a missing selected row, is shown to the user as a
                // message.
                try
                {
                    DataGrid dataGrid = sender as DataGrid;
                    var row = Helper.GetSelectedRow(dataGrid);
                    if (!row.IsEditing)
                    {
                        DeleteRow();
                    }   
                }
                catch
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Cannot Delete", "There was a problem in deleting the selected row(s), please check that you are not currently editing any fields and that no duplicates exist.");
                }
            }
        }

        /// <summary>
        /// Scrolling builds new rows that haven't been highlighted yet, so the highlight pass is
        /// rerun, limited by the same 50 ms guard.
        /// </summary>
        private void DgDeviceList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            HighlightDuplicate();
        }

        /// <summary>
        /// Sets the enabled state of the intercom and network cells on every built row. It also
        /// writes normalised intercom values back to the row's item according to its PanelMode, so
        /// it changes data as well as appearance.
        /// </summary>
        public void SetDisableColumns()
        {
            for (int i = 0; i < dgDeviceList.Items.Count; i++)
            {
                DataGridRow row = (DataGridRow)dgDeviceList.ItemContainerGenerator.ContainerFromIndex(i);
                // Rows the grid hasn't built are skipped, and they keep their stored values until
                // they scroll into view.
                if (row == null) continue;

                List<int> columnsToDisable = new List<int>();

                DoorLocalSettings dp = row.Item as DoorLocalSettings;
                if (dp == null) continue;

                // Site through GlobalPanelMode, indexes 2 to 8, are enabled first, so that the
                // PanelMode rules below only need to list the cells to disable.
                for (int column = (int)ColumnPosition.Site; column <= (int)ColumnPosition.GlobalPanelMode; column++)
                {
                    DataGridCell cell = Helper.GetCell(dgDeviceList, row, column);
                    cell.IsEnabled = true;
                }
                try
                {
                    // Any failure while toggling the network cells is ignored, so the PanelMode
                    // rules below still run for the row.
                    for (int column = (int)ColumnPosition.IpAddress; column <= (int)ColumnPosition.Dns; column++)
                    {
                        if (dp.Network.DHCP_Enabled)
                        {
                            // Disable network fields to Inactive State
                            if (dgDeviceList.Columns[column].Visibility == Visibility.Visible) Helper.GetCell(dgDeviceList, row, column).IsEnabled = false;
                        }
                        else
                        {
                            // Enable network fields to Active State
                            if (dgDeviceList.Columns[column].Visibility == Visibility.Visible) Helper.GetCell(dgDeviceList, row, column).IsEnabled = true;
                        }
                    }
                }
                catch
                {

                }

                // get desired cells for disabling
                dp.Intercom.IgnoreBuilding = false;
                // No columns are disabled for a PanelMode not handled here, although
                // IgnoreBuilding has already been reset to false.
                switch (dp.Intercom.PanelMode)
                {
                    // A Building panel has no floor or room, so these are zeroed and locked, and
                    // Site is raised from 0 to 1.
                    case ObviFen.DnakeHeartbeat.PanelType.Building:
                        if (dp.Intercom.Site == 0) dp.Intercom.Site = 1;
                        dp.Intercom.Floor = 0;
                        dp.Intercom.Room = 0;
                        columnsToDisable.Add((int)ColumnPosition.Floor);
                        columnsToDisable.Add((int)ColumnPosition.Room);
                        columnsToDisable.Add((int)ColumnPosition.GlobalPanelMode);
                        break;
                    // Global panels depend on the sub-mode. Auto keeps a Site of at least 1 and
                    // zeroes the rest, while UserDefined and IgnoreBuilding zero all four values
                    // and lock all four columns.
                    case ObviFen.DnakeHeartbeat.PanelType.Global:
                        switch (dp.Intercom.GlobalPanelMode)
                        {
                            case PanelIntercomSettings.GlobalPanelEnum.Auto:
                                if (dp.Intercom.Site == 0) dp.Intercom.Site = 1;
                                dp.Intercom.Building = 0;
                                dp.Intercom.Floor = 0;
                                dp.Intercom.Room = 0;
                                columnsToDisable.Add((int)ColumnPosition.Building);
                                columnsToDisable.Add((int)ColumnPosition.Floor);
                                columnsToDisable.Add((int)ColumnPosition.Room);
                                dp.Intercom.IgnoreBuilding = false;
                                break;
                            case PanelIntercomSettings.GlobalPanelEnum.UserDefined:
                                dp.Intercom.Site = 0;
                                dp.Intercom.Building = 0;
                                dp.Intercom.Floor = 0;
                                dp.Intercom.Room = 0;
                                columnsToDisable.Add((int)ColumnPosition.Site);
                                columnsToDisable.Add((int)ColumnPosition.Building);
                                columnsToDisable.Add((int)ColumnPosition.Floor);
                                columnsToDisable.Add((int)ColumnPosition.Room);
                                dp.Intercom.IgnoreBuilding = false;
                                break;
                            // Same as UserDefined, except that the IgnoreBuilding flag is set on
                            // the item.
                            case PanelIntercomSettings.GlobalPanelEnum.IgnoreBuilding:
                                dp.Intercom.Site = 0;
                                dp.Intercom.Building = 0;
                                dp.Intercom.Floor = 0;
                                dp.Intercom.Room = 0;
                                columnsToDisable.Add((int)ColumnPosition.Site);
                                columnsToDisable.Add((int)ColumnPosition.Building);
                                columnsToDisable.Add((int)ColumnPosition.Floor);
                                columnsToDisable.Add((int)ColumnPosition.Room);
                                dp.Intercom.IgnoreBuilding = true;
                                break;
                        }
                        break;
                    // A Local panel needs a full address, so each value of 0 is raised to 1. For
                    // example, Site 0, Building 3, Floor 0, Room 5 becomes 1, 3, 1, 5.
                    case ObviFen.DnakeHeartbeat.PanelType.Local:
                        columnsToDisable.Add((int)ColumnPosition.GlobalPanelMode);
                        if (dp.Intercom.Site == 0) dp.Intercom.Site = 1;
                        if (dp.Intercom.Building == 0) dp.Intercom.Building = 1;
                        if (dp.Intercom.Floor == 0) dp.Intercom.Floor = 1;
                        if (dp.Intercom.Room == 0) dp.Intercom.Room = 1;
                        break;
                }
                // The values in columnsToDisable are ColumnPosition indexes, which Helper.GetCell
                // receives in the same way as the loops above.
                for (int index = 0; index < columnsToDisable.Count; index++)
                {
                    DataGridCell cell = Helper.GetCell(dgDeviceList, row, columnsToDisable[index]);
                    cell.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Comparer that CustomSort uses for the address-style columns. The sort member path
        /// chooses which property of DoorLocalSettings is compared.
        /// </summary>
        public class IpAddressResultSort : System.Collections.IComparer
        {
            private ListSortDirection _direction;
            private string _sortMember;

            public IpAddressResultSort(ListSortDirection direction, string sortMember)
            {
                _direction = direction;
                _sortMember = sortMember;
            }

            /// <summary>
            /// Both items are cast to DoorLocalSettings. Each address is converted with
            /// Helper.ToLongIpAddressString and the resulting strings are compared with
            /// string.CompareTo.
            /// </summary>
            public int Compare(object x, object y)
            {
                string first = string.Empty;
                string second = string.Empty;

                // A sort member not listed here leaves both strings empty, so the items compare as
                // equal.
                switch (_sortMember)
                {
                    case "Network.IP":
                        first = Helper.ToLongIpAddressString((x as DoorLocalSettings).Network.IP.ToString());
                        second = Helper.ToLongIpAddressString((y as DoorLocalSettings).Network.IP.ToString());
                        break;
                    case "Network.Mask":
                        first = Helper.ToLongIpAddressString((x as DoorLocalSettings).Network.Mask.ToString());
                        second = Helper.ToLongIpAddressString((y as DoorLocalSettings).Network.Mask.ToString());
                        break;
                    case "Network.Gateway":
                        first = Helper.ToLongIpAddressString((x as DoorLocalSettings).Network.Gateway.ToString());
                        second = Helper.ToLongIpAddressString((y as DoorLocalSettings).Network.Gateway.ToString());
                        break;
                    case "Network.DNS":
                        first = Helper.ToLongIpAddressString((x as DoorLocalSettings).Network.DNS.ToString());
                        second = Helper.ToLongIpAddressString((y as DoorLocalSettings).Network.DNS.ToString());
                        break;
                    case "SIP.Realm":
                        first = Helper.ToLongIpAddressString((x as DoorLocalSettings).SIP.Realm.ToString());
                        second = Helper.ToLongIpAddressString((y as DoorLocalSettings).SIP.Realm.ToString());
                        break;
                    case "SIP.StunServerIP":
                        first = Helper.ToLongIpAddressString((x as DoorLocalSettings).SIP.StunServerIP.ToString());
                        second = Helper.ToLongIpAddressString((y as DoorLocalSettings).SIP.StunServerIP.ToString());
                        break;
                }

                // Descending order is produced by swapping the operands, not by negating the
                // result.
                if (_direction == ListSortDirection.Ascending)
                {
                    return first.CompareTo(second);
                }
                else
                {
                    return second.CompareTo(first);
                }
            }
        }
    }
}
