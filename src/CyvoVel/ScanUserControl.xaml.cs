/*
 * Finds devices on the local network, lists them in a WPF DataGrid and runs per-device actions
 * from a row context menu. BeginSearch clears the list and starts a DnakeHeartbeat search, and
 * each BroadcastDeviceReceived adds one row per new MAC to DiscoveredDevices. When the progress
 * animation completes, the grid is bound, the SearchType filter is applied and an optional legacy
 * UDP search is chained. The header check box and row check boxes stay in step through
 * AllSelected, guarded by _allSelectedChanging. Row menu actions use the device captured in
 * MenuItem: web page, telnet reboot, ADB screen streaming with mouse-driven touch input, a call
 * request and model reassignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Linq;
using System.Threading.Tasks;
using ObviFen;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Collections;
using System.IO;
using System.Diagnostics;
using CyvoVel.Hacker;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using VelraVia;
using VelraVia.MessageBox;
using System.Text.RegularExpressions;
using static ObviFen.DnakeHeartbeat;

namespace CyvoVel
{
    /// <summary>
    /// Interaction logic for ScanUserControl.xaml
    /// </summary>
    public partial class ScanUserControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Progress animation for the current search. BeginSearch and BeginLegacySearch each
        /// replace it, and StopSearch unhooks its Completed handler, so StopSearch must follow at
        /// least one BeginSearch or this is still null.
        /// </summary>
        private DoubleAnimation animation;
        private DataGridRow selectedRow;
        /// <summary>
        /// One discovery object serves every search this control starts; its two events are hooked
        /// once in the constructor.
        /// </summary>
        private DnakeHeartbeat searchDevices;
        /// <summary>
        /// Remembers the includeLegacy argument of the last BeginSearch so Animation_Completed can
        /// chain the legacy search and Refresh can repeat the same kind of scan.
        /// </summary>
        private bool _includeLegacy;
        /// <summary>
        /// Re-entrancy guard shared by AllSelectedChanged, RecheckAllSelected and CheckUnCheckAll.
        /// While it is set, per-row IsChecked changes do not recompute the header state.
        /// </summary>
        private bool _allSelectedChanging;
        /// <summary>
        /// Window of the running screen stream, created anew by each RunScreenCap call.
        /// </summary>
        private ScreenCapWindow imgWindow;

        /// <summary>
        /// Set true when either search starts, and false by its completion handler or by
        /// StopSearch.
        /// </summary>
        public bool IsScanInProgress { get; set; }

        /// <summary>
        /// Raised after the SelectedItem has changed.
        /// </summary>
        public event EventHandler<DataGridSelectionChanged> SelectionChanged;

        /// <summary>
        /// Raises the SelectionChanged event.
        /// </summary>
        protected virtual void OnSelectionChanged(DataGridSelectionChanged e)
        {
            // The null-conditional call skips raising when nothing has subscribed.
            this.SelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Carries the row device that DgDevices_SelectionChanged found as the grid's current item.
        /// </summary>
        public class DataGridSelectionChanged : EventArgs
        {
            public ScanUserControl.DataGridDevice Device { get; set; }
        }

        /// <summary>
        /// Source collection for the grid; rows are added by SearchDevices_BroadcastDeviceReceived
        /// and removed in place by the two ApplyFilter methods.
        /// </summary>
        public ObservableCollection<DataGridDevice> DiscoveredDevices = new ObservableCollection<DataGridDevice>();
        /// <summary>
        /// Tri-state header value: true when all rows are checked, false when none are, null when
        /// it is mixed.
        /// </summary>
        private bool? _allSelected = false;
        /// <summary>
        /// Set by DataGridRow_ContextMenuOpening when a row prepared the menu, so
        /// DataGrid_ContextMenuOpening, which sees the same opening afterwards, leaves the menu
        /// alone; the menu's closing clears it.
        /// </summary>
        private bool _isContextMenuHandled = false;
        /// <summary>
        /// When false, DataGridRow_ContextMenuOpening marks the opening handled so the row menu
        /// does not appear.
        /// </summary>
        public bool IsContextMenuEnabled {
            get
            {
                return _isContextMenuEnabled;
            }
            set
            {
                _isContextMenuEnabled = value;
            }
        }

        /// <summary>
        /// One ADB client shared by the screen stream and model reassignment; its AdbPath is filled
        /// in lazily by the extraction steps below.
        /// </summary>
        private OrcADB adbClient = new OrcADB();
        /// <summary>
        /// Set by the stream loop on each frame; AdbScreenCap_MenuItem_Click reads it to decide
        /// whether a running stream must be cancelled first.
        /// </summary>
        private bool IsRunningScreenCap = false;
        /// <summary>
        /// Cross-thread stop flag: written by the click handler and the inactivity timer, and read
        /// by the frame loop, which closes the window when it is set.
        /// </summary>
        private bool CancelRequest = false;
        /// <summary>
        /// Last device reported through SelectionChanged.
        /// </summary>
        public DataGridDevice SelectedItem { get; private set; }
        /// <summary>
        /// The row device captured when its context menu opens. Inside methods, MenuItem in an
        /// expression means this property, while MenuItem in a declaration or an as-cast means the
        /// WPF control type.
        /// </summary>
        public object MenuItem { get; private set; }
        private bool _isContextMenuEnabled = true;
        /// <summary>
        /// Wires discovery events and the custom IP sort, then sets the remote-screen menu's
        /// visibility once from the login at construction time.
        /// </summary>
        public ScanUserControl()
        {
            InitializeComponent();
            searchDevices = new DnakeHeartbeat();
            searchDevices.BroadcastDeviceReceived += SearchDevices_BroadcastDeviceReceived;
            searchDevices.BroadcastStateChanged += SearchDevices_BroadcastStateChanged;
            // Lets SearchResults_Sorting replace the grid's default sort for the IP column.
            dgDevices.Sorting += SearchResults_Sorting;

            // The remote screen menu is shown only for the Soltedex, SoltedexEngineer and
            // AdvInstaller logins.
            switch (StaticVariables.UserLogin)
            {
                case AuthUser.Soltedex:
                    menuAdbScreenCap.Visibility = Visibility.Visible;
                    break;
                case AuthUser.SoltedexEngineer:
                    menuAdbScreenCap.Visibility = Visibility.Visible;
                    break;
                case AuthUser.AdvInstaller:
                    menuAdbScreenCap.Visibility = Visibility.Visible;
                    break;
                default:
                    menuAdbScreenCap.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        public void EnableScanButton()
        {
            btnRefreshScan.IsEnabled = true;
        }

        public void DisableScanButton()
        {
            btnRefreshScan.IsEnabled = false;
        }

        /// <summary>
        /// Removes every unchecked row from the source collection itself rather than from a view.
        /// Walking backwards keeps RemoveAt from shifting rows that are not yet visited: with [A
        /// unchecked, B checked], i=1 keeps B and i=0 removes A.
        /// </summary>
        public void ApplyFilterForIsChecked()
        {
            for (int i = DiscoveredDevices.Count - 1; i >= 0; i--)
            {
                if (!DiscoveredDevices[i].IsChecked)
                {
                    DiscoveredDevices.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Null means no device-type filter; the completion handlers test HasValue before
        /// filtering.
        /// </summary>
        private DnakeHeartbeat.DeviceType? _searchType = null;

        public DnakeHeartbeat.DeviceType? SearchType
        {
            get { return this._searchType; }
            set { this._searchType = value; }
        }

        /// <summary>
        /// Same backward removal as ApplyFilterForIsChecked, keeping only rows whose Type equals
        /// the given type; with null, nothing is removed.
        /// </summary>
        public void ApplyFilterForDeviceType(DnakeHeartbeat.DeviceType? type)
        {
            if(type.HasValue)
            {
                for (int i = DiscoveredDevices.Count - 1; i >= 0; i--)
                {
                    if (DiscoveredDevices[i].Type != type)
                    {
                        DiscoveredDevices.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts and groups the grid's default view by Upgrade_Successful. Each step's exceptions
        /// are swallowed, so a view that rejects either change is left as it was.
        /// </summary>
        public void ApplyGroupFilter()
        {
            try
            {
                var dataView = CollectionViewSource.GetDefaultView(dgDevices.ItemsSource);
                if (dataView != null)
                {
                    if (dataView.CanGroup == true)
                    {
                        // Apply Group filter
                        if (dataView.CanSort == true)
                        {
                            try
                            {
                                dataView.SortDescriptions.Clear();
                                // Upgrade_Successful is a ProgressState, so ascending order
                                // follows the enum values: Upgrading(0), Queued, Failed,
                                // Completed, Cancelled(4).
                                dataView.SortDescriptions.Add(new SortDescription("Upgrade_Successful", ListSortDirection.Ascending));
                            }
                            catch
                            {

                            }
                            
                        }

                        if (dataView.CanGroup == true)
                        {
                            try
                            {
                                dataView.GroupDescriptions.Clear();
                                dataView.GroupDescriptions.Add(new PropertyGroupDescription("Upgrade_Successful"));
                            }
                            catch
                            {

                            }   
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Undoes ApplyGroupFilter by clearing all sort and group descriptions, which also drops
        /// any sort set by DefaultSort.
        /// </summary>
        public void ClearGroupFilter()
        {
            try
            {
                var dataView = CollectionViewSource.GetDefaultView(dgDevices.ItemsSource);

                if (dataView != null)
                {
                    if (dataView.CanGroup == true)
                    {
                        // Clear Group filter
                        if (dataView.CanSort == true)
                        {
                            try
                            {
                                dataView.SortDescriptions.Clear();
                            }
                            catch
                            {

                            }
                        }

                        if (dataView.CanGroup == true)
                        {
                            try
                            {
                                dataView.GroupDescriptions.Clear();
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// ShowHideColumn uses these values as column indexes, so their order must match the order
        /// of the DataGrid's columns.
        /// </summary>
        public enum ColumnPosition
        {
            IsChecked,
            DnakeId,
            Site,
            Building,
            Floor,
            Room,
            ProvisionId,
            IpAddress,
            MacAddress,
            DeviceType,
            Model,
            DeviceIndex,
            Firmware,
            BuildDate,
            BuildMode,
            Modules,
            Percentage,
            UpgradeStage1,
            UpgradeStage2,
            UpgradeStage3,
            UpgradeStage4,
            UpgradeStage5,
            UpgradeStage6,
            UpgradeStage7
        }

        /// <summary>
        /// The numeric values matter: the stage properties of DataGridDevice store them as ints,
        /// and ApplyGroupFilter sorts by them.
        /// </summary>
        public enum ProgressState
        {
            Upgrading = 0,
            Queued = 1,
            Failed = 2,
            Completed = 3,
            Cancelled = 4
        }

        /// <summary>
        /// Switches the grid to the device-information view. Columns not named here (check box,
        /// ProvisionId, MAC, DeviceIndex) keep whatever visibility they had.
        /// </summary>
        public void HideUpgradeStages()
        {
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.DnakeId, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.Site, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.Building, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.Floor, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.Room, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.IpAddress, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.DeviceType, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.Model, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.Firmware, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.BuildDate, Visibility.Visible);
            // Build Mode is shown only for the Soltedex login.
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.BuildMode, StaticVariables.UserLogin == AuthUser.Soltedex ? Visibility.Visible : Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.Modules, Visibility.Visible);

            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.Percentage, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage1, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage2, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage3, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage4, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage5, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage6, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage7, Visibility.Collapsed);
        }

        /// <summary>
        /// Switches to the upgrade-progress view, hiding identity and firmware columns and showing
        /// Percentage plus the seven stage columns. Site, Building, Floor and Room are not touched,
        /// so they keep the state HideUpgradeStages gave them.
        /// </summary>
        public void ShowUpgradeStages()
        {
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.DnakeId, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.IpAddress, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.DeviceType, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.Model, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.Firmware, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.BuildDate, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.BuildMode, Visibility.Collapsed);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.Modules, Visibility.Collapsed);

            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.Percentage, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage1, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage2, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage3, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage4, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage5, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage6, Visibility.Visible);
            this.ShowHideColumn((int)ScanUserControl.ColumnPosition.UpgradeStage7, Visibility.Visible);
        }

        /// <summary>
        /// Starts a scan: resets grouping, list and header state, disables the grid, then starts
        /// the discovery and a progress animation whose completion, Animation_Completed, processes
        /// the results.
        /// </summary>
        public void BeginSearch(bool includeLegacy = false)
        {
            // Clears any upgrade grouping left from earlier use before the list is refilled.
            ClearGroupFilter();
            _includeLegacy = includeLegacy;
            // Rows from the previous scan are dropped, so duplicate filtering by MAC starts fresh.
            DiscoveredDevices.Clear();
            txtScanFound.Text = "";
            this.Cursor = Cursors.Wait;
            dgDevices.IsEnabled = false;
            dgDevices.Opacity = 0.75;
            searchProgress.Visibility = Visibility.Visible;
            searchProgress.Value = 0;
            searchProgress.Maximum = 10000;
            // The 10-second span given here sets the scan window that the animation below is timed
            // against.
            searchDevices.SearchForDevices(TimeSpan.FromSeconds(10), DnakeHeartbeat.DiscoveryType.Soltedex, true);
            // The bar runs from 0 to 10000 over 10.5 s, half a second past the 10-second search
            // span, and results are read only when it completes.
            animation = new DoubleAnimation()
            {
                From = 0,
                To = 10000,
                Duration = new Duration(TimeSpan.FromMilliseconds(10500))
            };
            // A new animation is built per scan, so each scan hooks its own Completed handler.
            animation.Completed += Animation_Completed;
            searchProgress.BeginAnimation(ProgressBar.ValueProperty, animation);
            IsScanInProgress = true;

            try
            {
                // Resets the header to unchecked through AllSelected. The try absorbs any
                // exception thrown by check-box handlers that this change triggers while the grid
                // is not yet bound.
                this.chkSelectAll.IsChecked = this.AllSelected = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Second stage of a scan with includeLegacy, started by Animation_Completed. It keeps the
        /// rows found so far and adds legacy replies to the same collection.
        /// </summary>
        private void BeginLegacySearch()
        {
            this.Cursor = Cursors.Wait;
            dgDevices.IsEnabled = false;
            dgDevices.Opacity = 0.75;
            searchProgress.Visibility = Visibility.Visible;
            searchProgress.Value = 0;
            searchProgress.Maximum = 10000;
            // Sends a UDP request to DnakeDiscoveryPort, imported through the static using of
            // DnakeHeartbeat, for the same 10-second span.
            searchDevices.SendUdpRequest(TimeSpan.FromSeconds(10), DnakeDiscoveryPort, null, true);
            animation = new DoubleAnimation()
            {
                From = 0,
                To = 10000,
                Duration = new Duration(TimeSpan.FromMilliseconds(10500))
            };
            // Completion goes to Animation_LegacyCompleted, which binds and filters the combined
            // results.
            animation.Completed += Animation_LegacyCompleted;
            searchProgress.BeginAnimation(ProgressBar.ValueProperty, animation);
            IsScanInProgress = true;

            try
            {
                this.chkSelectAll.IsChecked = this.AllSelected = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Ends a legacy scan the same way Animation_Completed ends a plain one: bind, filter by
        /// SearchType if set, report the count and sort by ID.
        /// </summary>
        private void Animation_LegacyCompleted(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            IsScanInProgress = false;


            // Binding happens here because Animation_Completed skips binding when the legacy stage
            // follows.
            dgDevices.ItemsSource = DiscoveredDevices;
            txtScanFound.Text = "";
            if(SearchType.HasValue)
            {
                ApplyFilterForDeviceType(SearchType);
                this.txtScanFound.Text = string.Format("Scan has found {0} device(s)", DiscoveredDevices.Count);
            }
            else
            {
                // Without a type filter, an empty result shows a message and returns right after
                // it.
                if (DiscoveredDevices.Count == 0)
                {
                    MainWindow.Current.MessageBoxPanel.ShowMessageBox("Scan Results", "The scan did not detect any devices on the network.\rTry refreshing the scan again. If this problem persists, double check all network points and ensure that your network is configured correctly.");
                    return;
                }
                else
                {
                    this.txtScanFound.Text = string.Format("Scan has found {0} device(s)", DiscoveredDevices.Count);
                }
            }
            searchProgress.Visibility = Visibility.Collapsed;
            dgDevices.IsEnabled = true;
            dgDevices.Opacity = 1;
            // Sorts the default view by ID ascending through the dispatcher.
            Dispatcher.Invoke(() =>
            {
                DefaultSort("ID", ListSortDirection.Ascending);
            });
            
        }

        /// <summary>
        /// Ends the first scan stage. Without legacy it binds, filters and sorts; with legacy it
        /// leaves binding to the legacy stage and only re-enables the grid before chaining.
        /// </summary>
        private async void Animation_Completed(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            IsScanInProgress = false;
            this.txtScanFound.Text = "";

            // With a SearchType the count is shown even when it is zero, and no empty-result
            // message appears.
            if (!_includeLegacy)
            {
                if (SearchType.HasValue)
                {

                    dgDevices.ItemsSource = DiscoveredDevices;
                    ApplyFilterForDeviceType(SearchType);
                    this.txtScanFound.Text = string.Format("Scan has found {0} device(s)", DiscoveredDevices.Count);

                }
                else
                {
                    if(DiscoveredDevices.Count == 0)
                    {
                        MainWindow.Current.MessageBoxPanel.ShowMessageBox("Scan Results", "The scan did not detect any devices on the network.\rTry refreshing the scan again. If this problem persists, double check all network points and ensure that your network is configured correctly.");
                        return;
                    }
                    else
                    {
                        this.txtScanFound.Text = string.Format("Scan has found {0} device(s)", DiscoveredDevices.Count);
                    }
                    // Bound after the count check, so an empty result returns before the grid is
                    // bound.
                    dgDevices.ItemsSource = DiscoveredDevices;
                }
                Dispatcher.Invoke(() =>
                {
                    DefaultSort("ID", ListSortDirection.Ascending);
                });
            }
            
            searchProgress.Visibility = Visibility.Collapsed;
            dgDevices.IsEnabled = true;
            dgDevices.Opacity = 1;

            // Hooks each device found so far so that changing its check box updates the header
            // state through RecheckAllSelected.
            foreach (var device in DiscoveredDevices)
            {
                device.PropertyChanged += DataGridDevice_PropertyChanged;
            }

            // The second stage starts 500 ms after this handler re-enables the grid.
            if (_includeLegacy)
            {
                await Task.Delay(500);
                BeginLegacySearch();
            }
        }

        /// <summary>
        /// Setting this drives the rows: AllSelectedChanged pushes true or false to every device,
        /// and the header check box is then synced.
        /// </summary>
        public bool? AllSelected
        {
            get { return this._allSelected; }
            set
            {
                // The equality guard stops loops where the header check box handlers or
                // RecheckAllSelected set this back to the value it already holds.
                if (value == this._allSelected)
                    return;

                this._allSelected = value;
                // Rows are updated before the check box, so any handler fired by the check box
                // sees rows that already match.
                AllSelectedChanged();
                chkSelectAll.IsChecked = value;
            }
        }

        /// <summary>
        /// Only IsChecked changes matter; other properties raise PropertyChanged too and are
        /// ignored here.
        /// </summary>
        private void DataGridDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DataGridDevice.IsChecked))
                this.RecheckAllSelected();
        }

        /// <summary>
        /// Sets every DataGridDevice row in dgDevices.Items to the sender check box's state. It
        /// does nothing unless the sender is a check box and the grid has a check-box column at
        /// display index 0.
        /// </summary>
        private void CheckUnCheckAll(object sender, RoutedEventArgs e)
        {
            // Check if column checkbox state changed.
            CheckBox cb = sender as CheckBox;
            // The select column is found by display position, not by name.
            DataGridCheckBoxColumn selectColumn = dgDevices.Columns.OfType<DataGridCheckBoxColumn>().FirstOrDefault(c => c.DisplayIndex == 0);
            if (!(cb != null && selectColumn != null) || dgDevices?.Items == null)
                return;

            foreach (var item in dgDevices.Items)
            {
                if (!(item is DataGridDevice))
                    continue;

                // The flag is raised per row so RecheckAllSelected skips each intermediate, partly
                // checked state.
                _allSelectedChanging = true;
                ((DataGridDevice)item).IsChecked = (bool)cb.IsChecked;
                _allSelectedChanging = false;

            }
        }

        /// <summary>
        /// Applies a true or false header value to all rows; null, the mixed state, changes no row.
        /// </summary>
        private void AllSelectedChanged()
        {
            if (this._allSelectedChanging)
                return;

            try
            {
                // With the flag set, each row's PropertyChanged reaches RecheckAllSelected, which
                // returns at once instead of recomputing the header mid-loop.
                this._allSelectedChanging = true;

                if (this.AllSelected == true)
                    // User already set to Select All.
                    foreach (var x in DiscoveredDevices)
                        x.IsChecked = true;
                else if (this.AllSelected == false)
                    // User already set to Select None.
                    foreach (var x in DiscoveredDevices)
                        x.IsChecked = false;

            }
            finally
            {
                this._allSelectedChanging = false;
            }

        }

        /// <summary>
        /// Derives the header state from the rows after a single row changes. Example: three
        /// devices with two checked gives null, the mixed state.
        /// </summary>
        private void RecheckAllSelected()
        {
            if (this._allSelectedChanging)
                return;

            try
            {
                // All() is true for an empty collection, so with no rows the header becomes true.
                if(DiscoveredDevices.All(x => x.IsChecked))
                    // Every check box is selected.
                    this.AllSelected = true;
                else if (DiscoveredDevices.All(x => !x.IsChecked))
                    // No checkbox is selected.
                    this.AllSelected = false;
                else
                    // Some are, some aren't.
                    this.AllSelected = null;

            }
            finally
            {
                this._allSelectedChanging = false;
            }

            
        }

        /// <summary>
        /// Stops the discovery and unhooks Animation_Completed, so the running animation's end does
        /// not process results. Animation_LegacyCompleted stays hooked.
        /// </summary>
        public void StopSearch()
        {
            IsScanInProgress = false;
            this.searchDevices.StopSearch();
            // Throws if no search has run yet, because animation is still null.
            this.animation.Completed -= Animation_Completed;
        }

        /// <summary>
        /// Sets one column's visibility by index; an index at or past the column count is ignored.
        /// </summary>
        public void ShowHideColumn(int column, Visibility visibility)
        {
            if (this.dgDevices.Columns.Count > -1 && column < dgDevices.Columns.Count)
            {
                this.dgDevices.Columns[column].Visibility = visibility;
            }
        }

        /// <summary>
        /// Replaces the default view's sort with a single property sort and refreshes. Errors,
        /// including a null ItemsSource view, are swallowed.
        /// </summary>
        public void DefaultSort(string propertyName, ListSortDirection direction)
        {
            // First, get a collection view for the data grid.
            try
            {
                ICollectionView cvTasks = CollectionViewSource.GetDefaultView(dgDevices.ItemsSource);

                if (cvTasks != null)
                {
                    // Next, get default sort description
                    cvTasks.SortDescriptions.Clear();
                    cvTasks.SortDescriptions.Add(new SortDescription(propertyName, direction));

                    // Finally, refresh the view
                    cvTasks.Refresh();
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Logs each state change. The switch takes no action for any state; only the check after
        /// it does anything.
        /// </summary>
        private void SearchDevices_BroadcastStateChanged(object sender, DnakeHeartbeat.BroadcastStateEventArgs e)
        {
            Console.WriteLine(e.BroadcastState);
            switch (e.BroadcastState)
            {
                case DnakeHeartbeat.BroadcastState.Failed:
                    break;
                case DnakeHeartbeat.BroadcastState.Searching:
                    break;
                case DnakeHeartbeat.BroadcastState.Started:
                    break;
                case DnakeHeartbeat.BroadcastState.Stopped:
                    break;
                default:
                    break;
            }
            
            // When the discovery stops with at least one device in DeviceDiscovery, the grid is
            // sorted by ID.
            if(e.BroadcastState == DnakeHeartbeat.BroadcastState.Stopped && searchDevices.DeviceDiscovery.Count > 0)
            {
                // Invoke runs the sort on the control's dispatcher thread, whichever thread raised
                // the event.
                Dispatcher.Invoke(() =>
                {
                    DefaultSort("ID", ListSortDirection.Ascending);
                });
            }
        }

        /// <summary>
        /// Repeats the last scan mode, so a scan started with legacy also refreshes with legacy.
        /// </summary>
        public void Refresh()
        {
            BeginSearch(_includeLegacy);
        }

        /// <summary>
        /// Adds one row per reported device, skipping any whose MAC already appears in
        /// DiscoveredDevices; a second broadcast from the same MAC changes nothing, even if its
        /// other fields differ.
        /// </summary>
        private void SearchDevices_BroadcastDeviceReceived(object sender, DnakeHeartbeat.BroadcastDeviceReceivedEventArgs e)
        {
            // Add the device.
            if (DiscoveredDevices.ToList().FindIndex(x =>
            x.MAC == e.Device.MAC) == -1)
            {
                // Normalises display fields (empty firmware becomes "Legacy", a missing build date
                // becomes empty, an empty build mode becomes "N/A") and starts every upgrade stage
                // and the overall result at Queued with 0 percent.
                DiscoveredDevices.Add(new DataGridDevice()
                {
                    ProvisionID = e.Device.ProvisionID,
                    Building = e.Device.Building,
                    Firmware = string.IsNullOrEmpty(e.Device.Firmware) == true ? "Legacy" : e.Device.Firmware,
                    Floor = e.Device.Floor,
                    ID = e.Device.ID,
                    IP = e.Device.IP,
                    MAC = e.Device.MAC,
                    Model = e.Device.Model,
                    Room = e.Device.Room,
                    Site = e.Device.Site,
                    Type = e.Device.Type,
                    Modules = e.Device.Modules,
                    BuildDate = e.Device.BuildDate == null ? "" : e.Device.BuildDate.Value.ToShortDateString(),
                    BuildMode = string.IsNullOrEmpty(e.Device.BuildMode) == false ? e.Device.BuildMode : "N/A",
                    DeviceIndex = e.Device.DeviceIndex,
                    _01_UpgradeStarted = (int)ProgressState.Queued,
                    _02_PreparingFile = (int)ProgressState.Queued,
                    _03_TransferringFile = (int)ProgressState.Queued,
                    _04_VerifyingFile = (int)ProgressState.Queued,
                    _05_UpgradingDevice = (int)ProgressState.Queued,
                    _06_RebootingDevice = (int)ProgressState.Queued,
                    _07_Complete = (int)ProgressState.Queued,
                    Upgrade_Successful = ProgressState.Queued,
                    Upgrade_Ended = false,
                    Upgrade_Started = false,
                    Percentage = 0
                });
            }

        }

        /// <summary>
        /// Reports the grid's current item, not SelectedItem, and only when it is a DataGridDevice,
        /// so null items and non-device items raise nothing.
        /// </summary>
        private void DgDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgDevices.CurrentItem != null && dgDevices.CurrentItem is DataGridDevice)
            {
                SelectedItem = dgDevices.CurrentItem as DataGridDevice;
                OnSelectionChanged(new DataGridSelectionChanged() { Device = SelectedItem });
            }
        }

        /// <summary>
        /// Custom comparer for the IP column, set as ListCollectionView.CustomSort by
        /// SearchResults_Sorting.
        /// </summary>
        public class IpAddressResultSort : IComparer
        {
            private ListSortDirection _direction;
            public IpAddressResultSort(ListSortDirection direction)
            {
                _direction = direction;
            }

            /// <summary>
            /// Both addresses go through Helper.ToLongIpAddressString, and the converted values are
            /// compared instead of the raw address text.
            /// </summary>
            public int Compare(object x, object y)
            {
                var first = Helper.ToLongIpAddressString((x as DataGridDevice).IP.ToString());
                var second = Helper.ToLongIpAddressString((y as DataGridDevice).IP.ToString());

                if (_direction == ListSortDirection.Ascending)
                {
                    return first.CompareTo(second);
                }
                else
                {
                    // Descending order swaps the operands instead of negating the result.
                    return second.CompareTo(first);
                }
            }
        }

        /// <summary>
        /// Row model for the grid. Each setter raises PropertyChanged with its own property name,
        /// which the grid bindings and the control's IsChecked hook rely on.
        /// </summary>
        public class DataGridDevice : INotifyPropertyChanged
        {

            private bool _IsChecked;

            private int? _deviceIndex;
            private int? _room;
            private int? _floor;
            private int? _building;
            private int? _site;
            private string _modules;
            private string _firmware;
            private string _buildDate;
            private string _buildMode;
            private string _model;
            private DeviceType _type;
            private string _mAC;
            private IPAddress _iP;
            private Int64 _iD;
            private string _provisionID;

            private string _status;
            private int _percentage;

            private ProgressState _01_upgradeStarted;
            private ProgressState _02_preparingFile;
            private ProgressState _03_transferringFile;
            private ProgressState _04_verifyingFile;
            private ProgressState _05_upgradingDevice;
            private ProgressState _06_rebootingDevice;
            private ProgressState _07_complete;

            private bool _upgrade_Started;
            private bool _upgrade_Ended;
            private ProgressState _upgrade_Successful;

            public Int64 ID
            {
                get
                {
                    return _iD;
                }
                set
                {
                    _iD = value;
                    this.OnChanged("ID");
                }
            }
            public IPAddress IP
            {
                get
                {
                    return _iP;
                }
                set
                {
                    _iP = value;
                    this.OnChanged("IP");
                }
            }
            public string MAC
            {
                get
                {
                    return _mAC;
                }
                set
                {
                    _mAC = value;
                    this.OnChanged("MAC");
                }
            }
            public DeviceType Type
            {
                get
                {
                    return _type;
                }
                set
                {
                    _type = value;
                    this.OnChanged("Type");
                }
            }
            public string Model
            {
                get
                {
                    return _model;
                }
                set
                {
                    _model = value;
                    this.OnChanged("Model");
                }
            }
            public string Firmware
            {
                get
                {
                    return _firmware;
                }
                set
                {
                    _firmware = value;
                    this.OnChanged("Firmware");
                }
            }
            public string BuildDate
            {
                get
                {
                    return _buildDate;
                }
                set
                {
                    _buildDate = value;
                    this.OnChanged("BuildDate");
                }
            }
            public string BuildMode
            {
                get
                {
                    return _buildMode;
                }
                set
                {
                    _buildMode = value;
                    this.OnChanged("BuildMode");
                }
            }

            public string Modules
            {
                get
                {
                    return _modules;
                }
                set
                {
                    _modules = value;
                    this.OnChanged("Modules");
                }
            }
            public int? Site
            {
                get
                {
                    return _site;
                }
                set
                {
                    _site = value;
                    this.OnChanged("Site");
                }
            }
            public int? Building
            {
                get
                {
                    return _building;
                }
                set
                {
                    _building = value;
                    this.OnChanged("Building");
                }
            }
            public int? Floor
            {
                get
                {
                    return _floor;
                }
                set
                {
                    _floor = value;
                    this.OnChanged("Floor");
                }
            }
            public int? Room
            {
                get
                {
                    return _room;
                }
                set
                {
                    _room = value;
                    this.OnChanged("Room");
                }
            }
            public int? DeviceIndex
            {
                get
                {
                    return _deviceIndex;
                }
                set
                {
                    _deviceIndex = value;
                    this.OnChanged("DeviceIndex");
                }
            }
            public string ProvisionID
            {
                get
                {
                    return _provisionID;
                }
                set
                {
                    _provisionID = value;
                    this.OnChanged("ProvisionID");
                }
            }

            public string Status
            {
                get
                {
                    return _status;
                }
                set
                {
                    _status = value;
                    this.OnChanged("Status");
                }
            }
            public int Percentage
            {
                get
                {
                    return _percentage;
                }
                set
                {
                    _percentage = value;
                    this.OnChanged("Percentage");
                }
            }
            /// <summary>
            /// The seven stage properties store a ProgressState but expose it as an int. Setting 3
            /// stores Completed and reading it returns 3, and a value outside the enum is stored
            /// unchecked.
            /// </summary>
            public int _01_UpgradeStarted
            {
                get
                {
                    return (int)_01_upgradeStarted;
                }
                set
                {
                    _01_upgradeStarted = (ProgressState)value;
                    this.OnChanged("_01_UpgradeStarted");
                }
            }
            public int _02_PreparingFile
            {
                get
                {
                    return (int)_02_preparingFile;
                }
                set
                {
                    _02_preparingFile = (ProgressState)value;
                    this.OnChanged("_02_PreparingFile");
                }
            }
            public int _03_TransferringFile
            {
                get
                {
                    return (int)_03_transferringFile;
                }
                set
                {
                    _03_transferringFile = (ProgressState)value;
                    this.OnChanged("_03_TransferringFile");
                }
            }
            public int _04_VerifyingFile
            {
                get
                {
                    return (int)_04_verifyingFile;
                }
                set
                {
                    _04_verifyingFile = (ProgressState)value;
                    this.OnChanged("_04_VerifyingFile");
                }
            }
            public int _05_UpgradingDevice
            {
                get
                {
                    return (int)_05_upgradingDevice;
                }
                set
                {
                    _05_upgradingDevice = (ProgressState)value;
                    this.OnChanged("_05_UpgradingDevice");
                }
            }
            public int _06_RebootingDevice
            {
                get
                {
                    return (int)_06_rebootingDevice;
                }
                set
                {
                    _06_rebootingDevice = (ProgressState)value;
                    this.OnChanged("_06_RebootingDevice");
                }
            }
            public int _07_Complete
            {
                get
                {
                    return (int)_07_complete;
                }
                set
                {
                    _07_complete = (ProgressState)value;
                    this.OnChanged("_07_Complete");
                }
            }
            public bool Upgrade_Started
            {
                get
                {
                    return _upgrade_Started;
                }
                set
                {
                    _upgrade_Started = value;
                    this.OnChanged("Upgrade_Started");
                }
            }
            public bool Upgrade_Ended
            {
                get
                {
                    return _upgrade_Ended;
                }
                set
                {
                    _upgrade_Ended = value;
                    this.OnChanged("Upgrade_Ended");
                }
            }
            /// <summary>
            /// The property ApplyGroupFilter sorts and groups by.
            /// </summary>
            public ProgressState Upgrade_Successful
            {
                get
                {
                    return _upgrade_Successful;
                }
                set
                {
                    _upgrade_Successful = value;
                    this.OnChanged("Upgrade_Successful");
                }
            }

            /// <summary>
            /// Raises PropertyChanged on every set, even when the value does not change, so each
            /// assignment from the bulk check loops reaches DataGridDevice_PropertyChanged.
            /// </summary>
            public bool IsChecked
            {
                get
                {
                    return _IsChecked;
                }
                set
                {
                    _IsChecked = value;
                    this.OnChanged("IsChecked");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The string passed must equal the property name exactly, or bindings to that property
            /// will not update.
            /// </summary>
            private void OnChanged(string prop)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
                }
            }
        }

        private void BtnRefreshScan_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while a search is sending or receiving. A rescan starts only from
            // Stopped or Failed (a search that could not bind its port).
            if(searchDevices._BroadcastState == DnakeHeartbeat.BroadcastState.Stopped || searchDevices._BroadcastState == DnakeHeartbeat.BroadcastState.Failed)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Opens the captured device's web page in the default browser, using the URL form chosen
        /// by the login. Opening is attempted only while the grid's SelectedIndex is inside
        /// DiscoveredDevices.
        /// </summary>
        private void OpenWebSetting_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
                // The index check uses the grid selection, while the device used is MenuItem,
                // which is captured from the right-clicked row.
                if (dgDevices.SelectedIndex > -1 && dgDevices.SelectedIndex < DiscoveredDevices.Count)
                {
                    if (MenuItem != null)
                    {
                        DataGridDevice device = MenuItem as DataGridDevice;
                        if (device != null)
                        {
                            switch (StaticVariables.UserLogin)
                            {
                                case AuthUser.Soltedex:
                                    Process.Start(new ProcessStartInfo($"http://admin:YOUR_PASSWORD@{device.IP?.ToString()}") { UseShellExecute = true });
                                    break;
                                default:
                                    Process.Start(new ProcessStartInfo($"http://{device.IP?.ToString()}") { UseShellExecute = true });
                                    break;
                            }

                        }
                    }
                }
            }
            catch (Exception)
            {
                MainWindow.Current.MessageBoxPanel.ShowMessageBox("Error Browsing To Device", "There was a problem in opening the devices webpage, please try again.");
            }
            // The row actions are disabled after each attempt, whether or not it worked;
            // DataGridRow_ContextMenuOpening enables them again on the next opening.
            menuGotoWeb.IsEnabled = false;
            menuRebootDevice.IsEnabled = false;
            menuAdbScreenCap.IsEnabled = false;
        }

        /// <summary>
        /// Asks for confirmation, then sends the TelnetShell reboot command to the device's IP on
        /// port 9900 and reports the returned status. Any other status shows nothing.
        /// </summary>
        private async void RebootDevice_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (dgDevices.SelectedIndex > -1 && dgDevices.SelectedIndex < DiscoveredDevices.Count)
            {
                if (MenuItem != null)
                {
                    DataGridDevice device = MenuItem as DataGridDevice;
                    bool? answer = await MainWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Device Reboot", "Are you sure you want to reboot this device?", MessageBoxButton.YesNo);
                    if (answer == true)
                    {
                        switch (await TelnetShell.ConnectTelnet($"{device.IP.ToString()}", 9900, TelnetShell.Command.Reboot))
                        {
                            case CyvoVel.Hacker.TelnetShell.Status.Successful:
                                MainWindow.Current.MessageBoxPanel.ShowMessageBox("Device Reboot", "Device is rebooting, please wait...");
                                break;
                            case CyvoVel.Hacker.TelnetShell.Status.ConnectionError:
                                MainWindow.Current.MessageBoxPanel.ShowMessageBox("Error Rebooting Device", "The connection could not be established with the target device.");
                                break;
                            case CyvoVel.Hacker.TelnetShell.Status.Error:
                                MainWindow.Current.MessageBoxPanel.ShowMessageBox("Error Rebooting Device", "There was an error in rebooting the target device.");
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            // Runs on every path, including a cancelled confirmation.
            menuGotoWeb.IsEnabled = false;
            menuRebootDevice.IsEnabled = false;
            menuAdbScreenCap.IsEnabled = false;
        }

        /// <summary>
        /// Grid-level handler for the same menu opening. If no row claimed it, the click was
        /// outside any row, so the actions are disabled and the menu is cancelled.
        /// </summary>
        private void DataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (_isContextMenuHandled)
                return;
            menuGotoWeb.IsEnabled = false;
            menuRebootDevice.IsEnabled = false;
            menuAdbScreenCap.IsEnabled = false;
            e.Handled = true;
        }

        /// <summary>
        /// Resets the flag so the next opening starts unclaimed.
        /// </summary>
        private void DgDevices_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            _isContextMenuHandled = false;
            
        }

        /// <summary>
        /// Prepares the row menu: it resets all action states, captures the row's device in
        /// MenuItem, and enables the actions that fit that device.
        /// </summary>
        private void DataGridRow_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Reset first so a stale claim from an earlier opening cannot suppress
            // DataGrid_ContextMenuOpening.
            _isContextMenuHandled = false;
            menuGotoWeb.IsEnabled = false;
            menuRebootDevice.IsEnabled = false;
            menuAdbScreenCap.IsEnabled = false;
            menuCallDevice.IsEnabled = false;
            // This relies on AuthUser declaration order. Soltedex and every role declared after it
            // see Advanced Options.
            menuAdvancedOptions.Visibility = StaticVariables.UserLogin >= AuthUser.Soltedex ? Visibility.Visible : Visibility.Collapsed;
            if (sender is DataGridRow)
            {
                if(_isContextMenuEnabled == false)
                {
                    // A disabled context menu is cancelled, but the row is still captured and the
                    // opening is still claimed below.
                    e.Handled = true;
                }
                else
                {
                    menuGotoWeb.IsEnabled = true;
                    menuRebootDevice.IsEnabled = true;
                    menuAdbScreenCap.IsEnabled = true;
                }
                
                selectedRow = sender as DataGridRow;
                // The device captured here is what every menu action handler acts on.
                MenuItem = (DataGridDevice)selectedRow.Item;
                menuReassignModel.IsEnabled = false;
                // For the models the Reassign menu offers, only the two the device is not already
                // are offered; every other device takes the call-device branch.
                if (((DataGridDevice)selectedRow.Item).Model is "ORC-7T" or "ORC-7TF" or "ORC-7DE")
                {
                    menuCallDevice.Visibility = Visibility.Collapsed;
                    menuReassignModel.IsEnabled = true;
                    menuAssignModel7T.IsEnabled = false;
                    menuAssignModel7TF.IsEnabled = false;
                    menuAssignModel7DE.IsEnabled = false;
                    switch (((DataGridDevice)selectedRow.Item).Model)
                    {
                        case "ORC-7T":
                            menuAssignModel7TF.IsEnabled = true;
                            menuAssignModel7DE.IsEnabled = true;
                            break;
                        case "ORC-7TF":
                            menuAssignModel7T.IsEnabled = true;
                            menuAssignModel7DE.IsEnabled = true;
                            break;
                        case "ORC-7DE":
                            menuAssignModel7T.IsEnabled = true;
                            menuAssignModel7TF.IsEnabled = true;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    menuCallDevice.Visibility = Visibility.Visible;
                    try
                    {
                        // Derives a Version from the firmware text in one of two shapes. Any
                        // format that fails to parse or is too short throws inside the try, so the
                        // call action stays disabled.
                        string[] firmwareSplit = ((DataGridDevice)selectedRow.Item).Firmware.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                        string[] standarisedFormat = ((DataGridDevice)selectedRow.Item).Firmware.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                        Version version;
                        if (standarisedFormat != null && standarisedFormat?.Length > 2)
                        {
                            version = new Version($"{firmwareSplit[0]}.0");
                        }
                        else
                        {
                            char[] chars = ((DataGridDevice)selectedRow.Item).Firmware.ToCharArray();
                            version = new Version($"{chars[0]}.{chars[1]}.{chars[2]}.0");
                        }

                        if (version >= new Version("1.6.0"))
                        {
                            menuCallDevice.IsEnabled = true;
                        }
                    }
                    catch
                    {

                    }
                    
                }
                // Claims the opening so DataGrid_ContextMenuOpening returns without cancelling the
                // menu.
                _isContextMenuHandled = true;
                return;
            }
            // A sender that is not a row cancels the menu.
            e.Handled = true;
        }

        /// <summary>
        /// Only the column whose SortMemberPath is "IpAddress" is intercepted; every other column
        /// keeps the DataGrid's built-in sort.
        /// </summary>
        private void SearchResults_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                DataGridColumn column = e.Column;
                if (column.SortMemberPath != "IpAddress")
                    return;

                // Set custom sort descriptor

                IComparer comparer = null;
                // Marking the event handled stops the grid from applying its own sort after this
                // one.
                e.Handled = true;

                // The direction toggles: unsorted (null) or Descending becomes Ascending, and
                // Ascending becomes Descending. The first click on the column sorts ascending.
                ListSortDirection newDir = column.SortDirection != ListSortDirection.Ascending ?
                   ListSortDirection.Ascending : ListSortDirection.Descending;
                column.SortDirection = newDir;

                // The default view of an ObservableCollection is a ListCollectionView, which is
                // what accepts CustomSort; a failed cast only logs the error.
                ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(dgDevices.ItemsSource);
                comparer = new IpAddressResultSort(newDir);
                lcv.CustomSort = comparer;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Checks every row in ItemsSource. For devices hooked in Animation_Completed, each change
        /// also runs RecheckAllSelected, so AllSelected follows as the loop proceeds.
        /// </summary>
        private void ChkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (DataGridDevice item in (IEnumerable)dgDevices.ItemsSource)
            {
                item.IsChecked = true;
            }
        }

        /// <summary>
        /// Mirror of ChkSelectAll_Checked that unchecks every row.
        /// </summary>
        private void ChkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (DataGridDevice item in (IEnumerable)dgDevices.ItemsSource)
            {
                item.IsChecked = false;
            }
        }

        /// <summary>
        /// Starts a remote screen stream for the captured device: it cancels any running stream,
        /// prepares adb, closes open stream windows, connects over TCP port 5555 and hands off to
        /// RunScreenCap. Every path that does not reach RunScreenCap ends at the failure dialog
        /// below.
        /// </summary>
        private async void AdbScreenCap_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sets CancelRequest and waits a fixed 3 s for the running loop to see it and
                // close its window; nothing here confirms that it has stopped.
                if(IsRunningScreenCap == true)
                {
                    MainWindow.Current.ShowLoading("Disconnecting from Remote Device\r\nPlease Wait...");
                    CancelRequest = true;
                    await Task.Delay(3000);
                }

                string dir = AppDomain.CurrentDomain.BaseDirectory;

                // An AdbPath containing ".exe" is taken to mean adb is already in place, so only
                // the old connections are dropped. Otherwise the packages are extracted into the
                // application base directory and the launch path is adopted.
                if (adbClient.AdbPath.Contains(".exe"))
                {
                    adbClient.DisconnectAll();
                }
                else
                {
                    MainWindow.Current.ShowLoading("Extracting Files\r\nPlease Wait...");
                    await AdbPackages.Load(dir);
                    adbClient.AdbPath = AdbPackages.LaunchPath;
                }

                MainWindow.Current.ShowLoading("Connecting to Remote Device\r\nPlease Wait...");
                // As with the other row actions, the grid selection must be inside
                // DiscoveredDevices, while the target device comes from MenuItem.
                if (dgDevices.SelectedIndex > -1 && dgDevices.SelectedIndex < DiscoveredDevices.Count)
                {
                    if (MenuItem != null)
                    {
                        try
                        {
                            // Any open stream windows are closed before connecting, so the new
                            // stream is the one the loop's window check refers to.
                            if(Helpers.IsWindowOpen<Window>("ScreenCap"))
                            {
                                var windows = Helpers.GetWindows<Window>("ScreenCap");

                                foreach (var window in windows)
                                {
                                    window.Close();
                                }
                            }
                            DataGridDevice device = MenuItem as DataGridDevice;
                            // 5555 is adb's standard TCP port; the connect result is read only
                            // from adbClient.Output.
                            adbClient.Connect($"{device.IP.ToString()}:5555");
                            string adbOutput = adbClient.Output;
                            // The match includes the trailing "\r\n", so success depends on the
                            // exact line text in Output; anything else falls through to the
                            // failure dialog.
                            if (adbOutput.Contains($"connected to {device.IP.ToString()}:5555\r\n"))
                            {
                                MainWindow.Current.HideLoading();
                                RunScreenCap(device);
                                return;
                            }
                            
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            MainWindow.Current.HideLoading();
            SoltedexMessageBoxV2 notice = new SoltedexMessageBoxV2("Soltedex Toolbox - Remote Device Stream", "Remote Device Stream", "The connection to the selected to device could not be established.", MessageBoxOption.Ok, 0.8);
            notice.ShowDialog();
        }

        /// <summary>
        /// Streams the device screen into a ScreenCapWindow by repeated adb screencap and pull, and
        /// turns mouse gestures into adb input commands. Input handlers only set flags and points;
        /// the frame loop sends at most one pending gesture per pass before taking the next frame.
        /// </summary>
        private async void RunScreenCap(DataGridDevice e)
        {
            try
            {
                // Counts seconds without keyboard focus. InactiveTimer ticks once a second only
                // while the window has lost focus.
                int ScreenCapTimeOut = 0;
                System.Timers.Timer InactiveTimer = new System.Timers.Timer(1000)
                {
                    AutoReset = true,
                    Enabled = false
                };
                imgWindow = new ScreenCapWindow
                {
                    Title = $"Connecting to {e.IP.ToString()}"
                };
                if (e.Model == "ORC-E5")
                {
                    adbClient.Execute("\"am broadcast -a com.dnake.broadcast --es event com.dnake.talk.touch\"", $"-s {e.IP.ToString()}", false);
                }
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so this only sets
                // CancelRequest for the loop to act on. The counter passes 120 on the 121st tick,
                // and the stop comes on the 122nd, about two minutes after focus is lost.
                InactiveTimer.Elapsed += (x, xe) =>
                {
                    if (ScreenCapTimeOut > 120)
                    {
                        Console.WriteLine("Timer Cancelling Stream");
                        this.CancelRequest = true;
                        InactiveTimer.Stop();

                    }
                    else
                    {
                        Console.WriteLine("Timer Interval: " + (++ScreenCapTimeOut).ToString());
                    }
                };

                // Regaining focus stops the countdown and restarts it from zero.
                imgWindow.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((object sendr, KeyboardFocusChangedEventArgs ex) =>
                {
                    Console.WriteLine("Stream Got Focus");
                    ScreenCapTimeOut = 0;
                    InactiveTimer.Stop();
                });

                imgWindow.LostKeyboardFocus += new KeyboardFocusChangedEventHandler((object sendr, KeyboardFocusChangedEventArgs ex) =>
                {
                    try
                    {
                        Console.WriteLine("Stream Lost Focus");
                        InactiveTimer.Start();
                    }
                    catch (Exception)
                    {

                    }
                });
                imgWindow.Show();

                // Cleared here so a cancel left from an earlier stream does not close the new
                // window at once.
                CancelRequest = false;
                // Shared between the mouse handlers and the frame loop: the handlers record a
                // pending gesture and its points, and the loop consumes and clears them.
                bool isRightButtonDown = false;
                bool dragMove = false;
                bool userTap = false;
                bool userHold = false;

                Point touchTap = new Point();
                Point touchHold = new Point();
                Point scrollFrom = new Point();
                Point scrollTo = new Point();

                // A double-click queues a tap at the pointer position relative to deviceImg, in
                // image coordinates unscaled, and the overlay stays until a frame arrives with no
                // input pending. Input is ignored while the overlay is showing.
                imgWindow.MouseDoubleClick += new MouseButtonEventHandler((object sendr, MouseButtonEventArgs ex) =>
                {
                    if (imgWindow.IsLoading == false)
                    {
                        touchTap = Mouse.GetPosition(imgWindow.deviceImg);
                        dragMove = false;
                        userHold = false;
                        userTap = true;
                        imgWindow.ShowLoading("Waiting Touch Tap Input...");
                    }
                });

                // Right-button drag: pressing records the scroll start point.
                imgWindow.MouseRightButtonDown += (x, y) =>
                {
                    isRightButtonDown = true;
                    scrollFrom = Mouse.GetPosition(imgWindow.deviceImg);
                };

                imgWindow.MouseRightButtonUp += new MouseButtonEventHandler((object sendr, MouseButtonEventArgs ex) =>
                {
                    isRightButtonDown = false;
                });

                // On the first move with the right button held, this handler polls every
                // millisecond until release, then records the end point and queues a swipe from
                // scrollFrom to scrollTo.
                imgWindow.MouseMove += async (x, y) =>
                {
                    if (isRightButtonDown == false)
                        return;

                    while (isRightButtonDown)
                    {
                        await Task.Delay(1);
                    }
                    scrollTo = Mouse.GetPosition(imgWindow.deviceImg);
                    dragMove = true;
                    Dispatcher.Invoke(() =>
                    {
                        imgWindow.ShowLoading("Waiting For Scroll Input...");
                    });
                };

                // Long-press detection: the timer ticks once a second while the left button is
                // held.
                int touchHoldTimeout = 0;
                System.Timers.Timer touchHoldTimer = new System.Timers.Timer(1000)
                {
                    AutoReset = true,
                    Enabled = false
                };

                touchHoldTimer.Elapsed += (x, xe) =>
                {
                    // The counter goes 0→1→2→3 on the first three ticks, and the fourth tick
                    // passes the > 2 test, so a hold of about four seconds queues a long press.
                    if (touchHoldTimeout > 2)
                    {
                        dragMove = false;
                        userTap = false;
                        userHold = true;

                        touchHoldTimer.Stop();
                        // Elapsed runs on a pool thread, so the window call is marshalled to the
                        // dispatcher.
                        Dispatcher.Invoke(() =>
                        {
                            imgWindow.ShowLoading("Waiting Touch Hold Input...");
                        });
                    }
                    else
                    {
                        touchHoldTimeout++;
                    }
                };

                // Pressing records the hold point and starts counting, unless the overlay is
                // already up.
                imgWindow.MouseLeftButtonDown += new MouseButtonEventHandler((object sendr, MouseButtonEventArgs ex) =>
                {
                    if (imgWindow.IsLoading == false)
                    {
                        touchHold = Mouse.GetPosition(imgWindow.deviceImg);
                        touchHoldTimer.Start();
                    }
                });

                // Releasing before the threshold cancels the pending long press and resets the
                // count.
                imgWindow.MouseLeftButtonUp += new MouseButtonEventHandler((object sendr, MouseButtonEventArgs ex) =>
                {
                    touchHoldTimeout = 0;
                    touchHoldTimer.Stop();
                });

                // Counts consecutive loop passes whose adb output contains "error"; a successfully
                // pulled frame resets it.
                int errorWait = 0;

                await Task.Run(() =>
                {
                    // The frame loop runs on the dispatcher thread because every pass reads and
                    // writes imgWindow. Each pass yields to the dispatcher, so input is handled
                    // between frames. Task.Run waits for the lambda's task, so the cleanup after
                    // this Task runs once the loop ends.
                    Dispatcher.Invoke(async () =>
                    {
                        // The loop runs while Helpers.IsWindowOpen reports a "ScreenCap" window.
                        // The cancel, inactivity and error paths act by closing imgWindow, while a
                        // failed reconnect leaves through break.
                        while (Helpers.IsWindowOpen<Window>("ScreenCap"))
                        {
                            try
                            {
                                // CancelRequest comes from AdbScreenCap_MenuItem_Click or the
                                // inactivity timer.
                                if (this.CancelRequest == true)
                                {
                                    imgWindow.Close();
                                }

                                // At most one gesture is sent per pass, in the order tap, hold,
                                // scroll; a gesture queued behind another waits for a later pass.
                                if (userTap == true)
                                {
                                    Console.WriteLine($"Touch Tap --> X: {touchTap.X.ToString()} Y: {touchTap.Y.ToString()}");
                                    userTap = false;
                                    // "-s <ip>" is adb's device selector, needed because adb can
                                    // hold connections to several devices.
                                    adbClient.Execute($"input tap {touchTap.X} {touchTap.Y}", $"-s {e.IP.ToString()}", false);
                                }
                                else if (userHold == true)
                                {
                                    Console.WriteLine($"Touch Hold --> X: {touchHold.X.ToString()} Y: {touchHold.Y.ToString()}");
                                    userHold = false;
                                    // A long press is sent as a swipe that starts and ends at the
                                    // same point over 3000 ms.
                                    adbClient.Execute($"input swipe {touchHold.X} {touchHold.Y} {touchHold.X} {touchHold.Y} 3000", $"-s {e.IP.ToString()}", false);
                                }
                                else if (dragMove == true)
                                {
                                    Console.WriteLine($"Scrolling from --> X: {scrollFrom.X.ToString()} Y: {scrollFrom.Y.ToString()} to ---> X:{scrollTo.X.ToString()} Y: {scrollTo.Y.ToString()}");
                                    dragMove = false;
                                    adbClient.Execute($"input swipe {scrollFrom.X} {scrollFrom.Y} {scrollTo.X} {scrollTo.Y}", $"-s {e.IP.ToString()}", false);
                                }

                                imgWindow.Title = $"Connected to {e.IP.ToString()} - Last Refreshed at: {DateTime.Now.ToString("h:mm:ss tt - d/MMM")}";
                                IsRunningScreenCap = true;
                                // The frame is written on the device and then pulled to
                                // "screen.png", a relative path resolved against the process's
                                // current directory, not the application base directory.
                                adbClient.Execute("screencap /sdcard/screen.png", $"-s {e.IP.ToString()}", false);
                                adbClient.Pull($"/sdcard/screen.png", "screen.png", $"-s {e.IP.ToString()}");
                                string adbOutput = adbClient.Output;
                                // A frame counts only if adb reports one file pulled and the local
                                // file exists; each pass overwrites the same local file.
                                if (adbOutput.Contains("/sdcard/screen.png: 1 file pulled") && File.Exists("screen.png"))
                                {
                                    byte[] imgBytes = File.ReadAllBytes("screen.png");
                                    // One model's frames are rotated 270 degrees; all others are
                                    // shown as captured.
                                    BitmapImage img = LoadImage(imgBytes, e.Model == "ORC-E5" ? Rotation.Rotate270 : Rotation.Rotate0);
                                    imgWindow.DeviceScreenCapture = img;
                                    // The loading overlay stays up while a gesture is still
                                    // pending, so the user sees it is waiting to be sent.
                                    if (userTap == false && userHold == false && dragMove == false)
                                    {
                                        imgWindow.HideLoading();
                                    }
                                    errorWait = 0;
                                }
                                else if (adbOutput.Contains("adb: error: failed to get feature set: device offline\r\n"))
                                {
                                    imgWindow.Title = $"{e.IP.ToString()} Offline - Last Refreshed at: {DateTime.Now.ToString("h:mm:ss tt - d/MMM/yy")}";
                                    imgWindow.DeviceScreenCapture = null;
                                    imgWindow.ShowLoading("Device is Offline...");
                                }
                                else if (adbOutput.Contains("adb: error: failed to get feature set: more than one device/emulator\r\n"))
                                {
                                    // When adb reports several targets, all connections are
                                    // dropped and this device is reconnected. If reconnecting
                                    // fails, break ends the loop.
                                    adbClient.DisconnectAll();
                                    adbClient.Connect($"{e.IP.ToString()}:5555");
                                    adbOutput = adbClient.Output;
                                    if (adbOutput.Contains($"connected to {e.IP.ToString()}:5555\r\n"))
                                    {
                                        
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }

                                // Any output containing "error", including the offline case above,
                                // counts toward closing. Starting from 0, the 62nd consecutive
                                // error pass finds the count at 61 and closes the window.
                                if (adbOutput.Contains("error"))
                                {
                                    if (errorWait > 60)
                                    {
                                        imgWindow?.Close();
                                    }
                                    else
                                    {
                                        errorWait++;
                                    }
                                }
                                // Yielding at Background priority lets queued input and rendering
                                // run between frames.
                                await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Background);
                            }
                            catch (Exception)
                            { 
                                // A failing pass waits 500 ms before the loop tries again, instead
                                // of spinning.
                                await Task.Delay(500);
                            }
                        }
                    });
                });
                InactiveTimer.Stop();
                InactiveTimer.Dispose();
                adbClient.Disconnect(e.IP.ToString());
                IsRunningScreenCap = false;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Decodes PNG bytes into a frozen BitmapImage rotated as asked; null or empty input gives
        /// null.
        /// </summary>
        private static BitmapImage LoadImage(byte[] imageData, Rotation rotation)
        {
            if (imageData == null || imageData.Length == 0) return null;
            BitmapImage result = new BitmapImage();
            using (var mem = new MemoryStream(imageData))
            {
                mem.Position = 0;
                result.BeginInit();
                result.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad makes EndInit read the whole stream at once, which is what lets the
                // MemoryStream be disposed when the using block ends.
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.UriSource = null;
                result.Rotation = rotation;
                result.StreamSource = mem;
                result.EndInit();
            }
            // Freezing makes the bitmap read-only and usable from any thread.
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Asks for a destination, then sends a "call_start" UdpRequest to the captured device. The
        /// outcome is reported through the request's result events, each of which opens its own
        /// dialog.
        /// </summary>
        private async void menuCallDevice_Click(object sender, RoutedEventArgs e)
        {
            if (MenuItem != null && MenuItem is DataGridDevice)
            {

                // The clicked menu item's Tag selects the prompt ("RO" or other) and labels the
                // entry field.
                MenuItem menuItem = sender as MenuItem;
                DataGridDevice device = MenuItem as DataGridDevice;
                SoltedexMessageBoxV2 callDialog = new SoltedexMessageBoxV2("Soltedex Toolbox - Call Device", "Initialize Call", menuItem?.Tag?.ToString() == "RO" ? "Enter destination address to begin call" : "Enter destination address and port. ex(888 or 888:4444) to begin call");
                callDialog.WindowHeight = 165;
                // The entry starts at "888". The final pattern accepts digits optionally followed
                // by a colon and one to four digits: "888" and "888:4444" match, "888:12345" does
                // not.
                callDialog.PanelBox.Children.Add(new SoltedexTextEntryBoxV2($"{menuItem?.Tag}:", "888", null, new Regex(@"[^\d^\:]"), "^[0-9]+(\\:[0-9]{1,4})?$"));
                callDialog.UpdateLayout();
                callDialog.ValidateAcceptBtn();
                bool? answer = await callDialog.ShowDialogAsync();
                if (answer == true)
                {
                    MainWindow.Current.ShowLoading("Calling Device\r\nPlease Stand By...");
                    await Task.Delay(1000);
                    // Children[0] is the entry added above, provided the dialog's PanelBox held no
                    // children before it.
                    SoltedexTextEntryBoxV2 entry0 = callDialog.PanelBox.Children[0] as SoltedexTextEntryBoxV2;

                    UdpRequest request = new UdpRequest();
                    request.Host = device.IP.ToString();
                    request.DnakeId = device.ID;
                    request.Name = "call_name";
                    request.RequestType = "zrpc";
                    request.Method = "call_start";
                    request.Data.Add("addr");
                    // The address sent is the entered text plus ":" and the device ID; entry
                    // "888:4444" with ID 12 gives "888:4444:12".
                    request.Data.Add(entry0.TextBox.Text + ":" + device.ID);
                    request.MethodType = "call";

                    // The five handlers are attached before Execute so that none of its outcomes
                    // is missed.
                    request.RaiseException += (args) =>
                    {
                        SoltedexMessageBoxV2 exception = new SoltedexMessageBoxV2("Soltedex Toolbox - Call Device", "Device Call", "Something went wrong, the call request could not be processed.");
                        exception.ShowDialog();
                    };

                    request.RaiseTimeOut += (args) =>
                    {
                        SoltedexMessageBoxV2 exception = new SoltedexMessageBoxV2("Soltedex Toolbox - Call Device", "Device Call", "Request has timed out, please check your connection and try again.");
                        exception.ShowDialog();
                    };

                    request.RaiseInvalidRequest += (args) =>
                    {
                        SoltedexMessageBoxV2 exception = new SoltedexMessageBoxV2("Soltedex Toolbox - Call Device", "Device Call", "Something went wrong, the call request could not be processed.");
                        exception.ShowDialog();
                    };

                    request.RaiseInvalidResponse += (args) =>
                    {
                        SoltedexMessageBoxV2 exception = new SoltedexMessageBoxV2("Soltedex Toolbox - Call Device", "Device Call", "Something went wrong, the call request could not be processed.");
                        exception.ShowDialog();
                    };

                    request.RaiseSuccessful += (args) =>
                    {
                        SoltedexMessageBoxV2 exception = new SoltedexMessageBoxV2("Soltedex Toolbox - Call Device", "Device Call", "Call request has completed successfully!");
                        exception.ShowDialog();
                    };

                    // Loading is hidden once Execute completes, whichever outcome handler ran.
                    await request.Execute();
                    MainWindow.Current.HideLoading();
                }
            }
        }
        
        /// <summary>
        /// After confirmation, replaces the device's current model name with the menu item's Tag in
        /// both build.prop files over adb, sets the wifi property to match the new model, then
        /// reboots the device. The old name comes from the scanned row.
        /// </summary>
        private async void menuAssignModel_Click(object sender, RoutedEventArgs e)
        {
            if (MenuItem != null && MenuItem is DataGridDevice)
            {
                MenuItem rename = sender as MenuItem;
                DataGridDevice row = MenuItem as DataGridDevice;
                bool? result = await MainWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Confirm Model Assignment", $"Performing this action will change the selected model from {row.Model} to {rename.Tag}, are you sure you want to proceed?", MessageBoxButton.YesNo);
                if (result == true)
                {
                    // Both names are checked after confirmation but before anything is sent,
                    // because both are spliced into the sed commands below.
                    if (!IsSafeModelName(row.Model) || !IsSafeModelName(rename?.Tag?.ToString()))
                    {
                        MainWindow.Current.MessageBoxPanel.ShowMessageBox("Model Assignment Failed", "Could not assign this device.");
                        return;
                    }

                    MainWindow.Current.ShowLoading("Please Wait...");
                    // Extraction failures are swallowed inside ExtractAdb, so a missing adb shows
                    // up here as a failed connect.
                    await ExtractAdb();
                    try
                    {
                        adbClient.Connect($"{row.IP.ToString()}:5555");
                        string adbOutput = adbClient.Output;
                        if (adbOutput.Contains($"connected to {row.IP.ToString()}:5555\r\n"))
                        {
                            // /dnake/bin is remounted read-write first so the sed edit on its
                            // build.prop can be written.
                            adbClient.Execute("mount -o remount,rw /dnake/bin", $"-s {row.IP.ToString()}", false);
                            // The sed expression uses '/' as its delimiter inside double quotes,
                            // and IsSafeModelName rejects both characters in either name. Every
                            // occurrence of the old name in the file is replaced.
                            string cmd01 = "busybox sed -i \"s/" + row.Model + "/" + rename.Tag.ToString() + "/g\" /dnake/bin/build.prop";
                            adbClient.Execute(cmd01, $"-s {row.IP.ToString()}", false);
                            string cmd02 = "busybox sed -i \"s/" + row.Model + "/" + rename.Tag.ToString() + "/g\" /system/build.prop";
                            adbClient.Execute(cmd02, $"-s {row.IP.ToString()}", false);
                            // One target tag switches ro.wifi.enabled from false to true in both
                            // files; every other tag switches it from true to false.
                            switch (rename.Tag.ToString())
                            {
                                case "ORC-7T":
                                    adbClient.Execute("busybox sed -i \"s/ro.wifi.enabled=false/ro.wifi.enabled=true/g\" /dnake/bin/build.prop", $"-s {row.IP.ToString()}", false);
                                    adbClient.Execute("busybox sed -i \"s/ro.wifi.enabled=false/ro.wifi.enabled=true/g\" /system/build.prop", $"-s {row.IP.ToString()}", false);
                                    break;
                                default:
                                    adbClient.Execute("busybox sed -i \"s/ro.wifi.enabled=true/ro.wifi.enabled=false/g\" /dnake/bin/build.prop", $"-s {row.IP.ToString()}", false);
                                    adbClient.Execute("busybox sed -i \"s/ro.wifi.enabled=true/ro.wifi.enabled=false/g\" /system/build.prop", $"-s {row.IP.ToString()}", false);
                                    break;
                            }
                            MainWindow.Current.HideLoading();
                            MainWindow.Current.MessageBoxPanel.ShowMessageBox("Model Assigned", "Model has been assigned and is now rebooting, please wait for the unit to finish rebooting before rescanning.");
                            // The success message is shown before the reboot is sent, and the
                            // connection is dropped right after it.
                            adbClient.Reboot(OrcADB.BootState.System, $"-s {row.IP.ToString()}");
                            adbClient.Disconnect(row.IP.ToString());
                        }
                        else
                        {
                            MainWindow.Current.HideLoading();
                            MainWindow.Current.MessageBoxPanel.ShowMessageBox("Model Assignment Failed", "Could not assign this device.");
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        MainWindow.Current.MessageBoxPanel.ShowMessageBox("Model Assignment Failed", "Could not assign this device.");
                    }
                    // Runs after the catch and after success, but not after the early return on a
                    // failed connect, which hides loading itself.
                    MainWindow.Current.HideLoading();
                }
                
            }
        }

        /// <summary>
        /// True only for a non-empty string made wholly of ASCII letters, digits, '.', '_' and '-';
        /// spaces, quotes, '/' and shell metacharacters all fail.
        /// </summary>
        private static bool IsSafeModelName(string model)
        {
            return !string.IsNullOrEmpty(model) && Regex.IsMatch(model, "^[A-Za-z0-9._-]+$");
        }

        /// <summary>
        /// Same adb preparation as the start of AdbScreenCap_MenuItem_Click without the loading
        /// message: with an ".exe" path it disconnects everything, otherwise it extracts and adopts
        /// the launch path. Any exception is swallowed.
        /// </summary>
        private async Task ExtractAdb()
        {
            try
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;

                if (adbClient.AdbPath.Contains(".exe"))
                {
                    adbClient.DisconnectAll();
                }
                else
                {
                    await AdbPackages.Load(dir);
                    adbClient.AdbPath = AdbPackages.LaunchPath;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
