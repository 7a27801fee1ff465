/*
 * Drives a batch firmware upgrade screen. The chosen firmware image is opened as a zip archive and
 * checked by reading a version.xml entry, and the user then picks devices from the embedded scan
 * control. Checked devices are copied into DevicesToUpgrade, sorted by IP address and fed through
 * a fixed number of UpgradeProcess slots by a loop that polls every five seconds. Stage events
 * from each slot update the seven stage columns of the matching scanned device and the overall
 * progress bar, and a slot's End stage frees it for the next queued device. Cancelling only stops
 * devices still queued; once every device has ended, EndBatchUpgrade restores the controls and
 * shows a summary.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObviFen;
using static ObviFen.DnakeHeartbeat;
using CyvoVel.Upgrade;
using VelraVia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml;

namespace CyvoVel
{
    /// <summary>
    /// Interaction logic for BatchFirmwareUpgrade.xaml
    /// </summary>
    public partial class BatchFirmwareUpgrade : UserControl
    {
        /// <summary>
        /// Tag of the menu button last picked ("screen" or "door"); BtnRefreshScan_Click reads it
        /// to reapply the same device type to the scan control.
        /// </summary>
        private string searchParam;
        private Microsoft.Win32.OpenFileDialog openFileDialog;
        /// <summary>
        /// One entry per concurrent upgrade; a null entry is a free slot. The array is sized from
        /// _maxUpgradeSlots when the scheduling loop starts, and the End stage handler clears the
        /// entry whose IP address matches.
        /// </summary>
        public UpgradeProcess[] UpgradeSlots;
        private FileInfo firmwareLocation;
        private FirmwareVersion firmwareInfo;
        /// <summary>
        /// Set false at the start of every validation and true only once a version could be built
        /// from the archive; BtnBeginUpgrade_Click returns silently while it is false.
        /// </summary>
        private bool validFirmwareFile;

        public bool ValidFirmwareFile
        {
            get { return validFirmwareFile; }
            private set { validFirmwareFile = value; }
        }
        /// <summary>
        /// The setter also refreshes the firmware text box, so it reads firmwareLocation;
        /// FirmwareLocation has to be assigned before a non-null value is set. Null shows the
        /// invalid-file text and clears the tooltip.
        /// </summary>
        public FirmwareVersion FirmwareInfo
        {
            get { return firmwareInfo; }
            set
            {
                firmwareInfo = value;
                if (value == null)
                {
                    // Invalid Firmware File
                    txtFirmwareFile.Text = "Invalid Soltedex Firmware File";
                    txtFirmwareFile.ToolTip = null;
                }
                else
                {
                    if (value.BuildDate.HasValue)
                    {
                        txtFirmwareFile.Text = firmwareLocation.FullName;
                        txtFirmwareFile.ToolTip = string.Format("{0}{2}[v{1}b{3}]", firmwareLocation.Name, value.FileVersion.ToString(3), Environment.NewLine, value.BuildDate.Value.ToString("ddMMyyyy"));
                    }
                    else
                    {
                        txtFirmwareFile.Text = firmwareLocation.FullName;
                        txtFirmwareFile.ToolTip = string.Format("{0}{2}[v{1}]", firmwareLocation.Name, value.FileVersion.ToString(3), Environment.NewLine);
                    }
                }
            }
        }
        public FileInfo FirmwareLocation { get { return firmwareLocation; } set { firmwareLocation = value; } }
        /// <summary>
        /// A plain flag rather than a token: BtnCancelUpgrade_Click sets it and ProcessBatchUpgrade
        /// polls it, first before scheduling and then on every slot pass.
        /// </summary>
        private bool _cancellationToken = false;
        /// <summary>
        /// Holds the latest stage value of each device, indexed by its position in the sorted
        /// DevicesToUpgrade list; the progress bar is set to the sum of these values.
        /// </summary>
        private List<int> endedUpgrades = new List<int>();
        /// <summary>
        /// Default number of concurrent upgrades, matching the "4" preselected in the combo box.
        /// </summary>
        private int _maxUpgradeSlots = 4;
        public int MaxUpgradeSlots { get { return _maxUpgradeSlots; } private set { _maxUpgradeSlots = value; } }
        public List<ScanUserControl.DataGridDevice> DevicesToUpgrade { get; set; }
        /// <summary>
        /// A single client shared by every slot's preparation step, so the connect, push, execute
        /// and disconnect calls for different devices run one after another.
        /// </summary>
        private OrcADB adbClient = new OrcADB();

        public BatchFirmwareUpgrade()
        {
            InitializeComponent();
            // Puts the controls into their idle, enabled state before anything is shown.
            HideLoading();

            spUpgradeWindow.Visibility = Visibility.Collapsed;
            scanControl.btnRefreshScan.Click += BtnRefreshScan_Click;
            upgradeProgress.ValueChanged += UpgradeProgress_ValueChanged;

            PopulateMaxSlots();
        }

        /// <summary>
        /// Fills the slot combo box with 1, 2, 4, 8, 16, 32 and 64: the value doubles on each of
        /// the seven passes. Only the AuthUser.Soltedex login may change it.
        /// </summary>
        private void PopulateMaxSlots()
        {
            cbMaxUpgradeSlots.Items.Clear();
            int maxSlot = 1;
            for (int i = 0; i < 7; i++)
            {
                cbMaxUpgradeSlots.Items.Add(maxSlot);
                maxSlot += maxSlot;
            }
            cbMaxUpgradeSlots.Text = "4";
            cbMaxUpgradeSlots.IsEnabled = (StaticVariables.UserLogin == AuthUser.Soltedex) ? true : false;
        }

        /// <summary>
        /// Runs after the browse dialog as async void, so errors never reach the caller; every
        /// failure, including a missing version entry, lands in the catch, which clears
        /// FirmwareInfo and reports the problem.
        /// </summary>
        private async void Browse_FileAdded(string fileName)
        {
            try
            {
                validFirmwareFile = false;
                using (ZipArchive archive = ZipFile.OpenRead(fileName))
                {
                    // Entry names are collected in archive order, so an index found in this list
                    // is also the index of the same entry in archive.Entries.
                    List<string> entries = new List<string>();
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        entries.Add(entry.FullName);
                    }

                    // Soltedex Validation
                    if (entries.Contains("firmware/soltedex/cfg/system/device/version.xml"))
                    {
                        int soltedexVersion = entries.IndexOf(entries.FirstOrDefault(x => x == "firmware/soltedex/cfg/system/device/version.xml"));
                        using (StreamReader reader = new StreamReader(archive.Entries[soltedexVersion].Open()))
                        {
                            string xml = await reader.ReadToEndAsync();
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(xml);

                            // The XML is turned into JSON so the version fields can be read with
                            // nullable indexers instead of XPath.
                            string jsonString = JsonConvert.SerializeXmlNode(doc);
                            JObject jsonVersion = JObject.Parse(jsonString);

                            string format = @"dd-MM-yyyy";
                            DateTime? buildDate = null;
                            // The build date is optional: a missing or differently formatted value
                            // leaves buildDate null, and the tooltip then omits it.
                            if (DateTime.TryParseExact((string)jsonVersion["version"]?["build_date"],
                                format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime _buildDate))
                            {
                                buildDate = _buildDate;
                            }

                            // Two layouts are tried. Missing fields format as empty text, e.g.
                            // "...0", which Version rejects, so the catch retries with the fields
                            // directly under "version"; if that also fails, the outer catch marks
                            // the file invalid.
                            try
                            {
                                FirmwareInfo = new FirmwareVersion()
                                {
                                    FileVersion = new Version(string.Format("{0}.{1}.{2}.0",
                                        (string)jsonVersion["version"]?["system"]?["major"], (string)jsonVersion["version"]?["system"]?["minor"], (string)jsonVersion["version"]?["system"]?["minor2"])),
                                    BuildDate = buildDate,
                                    IsSoltedex = true
                                };
                                validFirmwareFile = true;
                            }
                            catch
                            {
                                FirmwareInfo = new FirmwareVersion()
                                {
                                    FileVersion = new Version(string.Format("{0}.{1}.{2}.0",
                                        (string)jsonVersion["version"]?["major"], (string)jsonVersion["version"]?["minor"], (string)jsonVersion["version"]?["minor2"])),
                                    BuildDate = buildDate,
                                    IsSoltedex = true
                                };
                                validFirmwareFile = true;
                            }
                        }
                    }
                    else if (entries.Contains("firmware/dnake/cfg/system/device/version.xml"))
                    {
                        int dnakeVersion = entries.IndexOf(entries.FirstOrDefault(x => x == "firmware/dnake/cfg/system/device/version.xml"));
                        JObject jsonVersion;
                        using (StreamReader reader = new StreamReader(archive.Entries[dnakeVersion].Open()))
                        {
                            string xml = await reader.ReadToEndAsync();
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(xml);

                            string jsonString = JsonConvert.SerializeXmlNode(doc);
                            jsonVersion = JObject.Parse(jsonString);
                        }

                        // Same two-layout fallback as the soltedex branch, but no build date is
                        // read for this kind of image.
                        try
                        {
                            FirmwareInfo = new FirmwareVersion()
                            {
                                FileVersion = new Version(string.Format("{0}.{1}.{2}.0",
                                        (string)jsonVersion["version"]?["system"]?["major"], (string)jsonVersion["version"]?["system"]?["minor"], (string)jsonVersion["version"]?["system"]?["minor2"])),
                                IsSoltedex = false
                            };
                            validFirmwareFile = true;
                        }
                        catch
                        {
                            FirmwareInfo = new FirmwareVersion()
                            {
                                FileVersion = new Version(string.Format("{0}.{1}.{2}.0",
                                        (string)jsonVersion["version"]?["major"], (string)jsonVersion["version"]?["minor"], (string)jsonVersion["version"]?["minor2"])),
                                IsSoltedex = false
                            };
                            validFirmwareFile = true;
                        }
                    }
                    else throw new Exception();
                }
            }
            catch (Exception ex)
            {
                // Invalid Upgrade File
                FirmwareInfo = null;
                await MainWindow.Current.MessageBoxPanel.ShowDialogMessageBox(
                    "Invalid Upgrade File",
                    "The firmware image is either corrupted or not a valid firmware file, try to use another firmware file. If the problem persists, please visit the download section at http://www.firmware-downloads.example to download a new firmware file for your device.",
                    null);

                // After the friendly dialog, the raw exception message and inner exception are
                // also shown.
                MessageBox.Show(string.Format("{0}\r\n{1}", ex.Message, ex.InnerException), "Error Handler");
            }
        }

        private void IpAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects keystrokes that Helper.IsIpAddressTextAllowed refuses, which keeps the octet
            // boxes read by BtnAddRange_Click to numeric text.
            e.Handled = !Helper.IsIpAddressTextAllowed(sender as TextBox, e.Text);
        }

        private void UpgradeProgress_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Shown as a whole percentage of the maximum set in BtnBeginUpgrade_Click, e.g. value
            // 12 with maximum 48 gives 25%. The handler also fires on every frame of the
            // SetProgressBar animation.
            double Progress = ((e.NewValue / upgradeProgress.Maximum) * 100);
            lblFirmwareStatus.Content = string.Format("Upgrade Progress {0}%", (int)Progress);
        }

        /// <summary>
        /// Begin is enabled only while at least one discovered device is checked; it stays disabled
        /// when the grid is empty.
        /// </summary>
        private void ScanControl_HeaderCheckboxPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            btnBeginUpgrade.IsEnabled = false;
            if (scanControl.dgDevices.Items.Count > 0)
            {
                foreach (ScanUserControl.DataGridDevice device in scanControl.DiscoveredDevices)
                {
                    if (device.IsChecked)
                    {
                        btnBeginUpgrade.IsEnabled = true;
                        return;
                    }
                }
            }
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Only .img files are offered, but Browse_FileAdded validates them as zip archives.
            openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Image Firmware Files|*.img";
            openFileDialog.Title = "Select an Image Firmware File";

            if (openFileDialog.ShowDialog() == true)
            {
                // Assigned before validation because the FirmwareInfo setter reads
                // firmwareLocation.
                FirmwareLocation = new FileInfo(openFileDialog.FileName);
                Browse_FileAdded(openFileDialog.FileName);
            }
        }

        private void BtnSelectDevice_Click(object sender, RoutedEventArgs e)
        {
            spMenuSelector.Visibility = Visibility.Collapsed;

            // The window switches from content-sized to a resizable window with a minimum size
            // before the device grid is shown.
            MainWindow.Current.SizeToContent = System.Windows.SizeToContent.Manual;
            MainWindow.Current.MinHeight = 680;
            MainWindow.Current.MinWidth = 1100;
            MainWindow.Current.ResizeMode = System.Windows.ResizeMode.CanResize;

            if (MainWindow.Current.IsWindowPreferenceMaximised)
                MainWindow.Current.WindowState = System.Windows.WindowState.Maximized;

            Button selectedMenu = sender as Button;
            searchParam = selectedMenu.Tag.ToString();
            // Tags other than "screen" and "door" leave the search type and menu description
            // unchanged.
            switch (searchParam)
            {
                case "screen":
                    MainWindow.Current.lblMenuDescription.Content += "\rSmart Screen";
                    scanControl.SearchType = DeviceType.SmartScreen;
                    break;
                case "door":
                    MainWindow.Current.lblMenuDescription.Content += "\rEntry Panel";
                    scanControl.SearchType = DeviceType.EntryPanel;
                    break;
            }

            spUpgradeWindow.Visibility = Visibility.Visible;
        }

        private void BtnRefreshScan_Click(object sender, RoutedEventArgs e)
        {
            // Clears the previous batch's progress and stage columns before the search type is
            // reapplied.
            SetProgressBar(0);
            // Reset upgrade progress stages when refreshing scan if available
            scanControl.HideUpgradeStages();

            switch (searchParam)
            {
                case "screen":
                    scanControl.SearchType = DeviceType.SmartScreen;
                    break;
                case "door":
                    scanControl.SearchType = DeviceType.EntryPanel;
                    break;
            }
        }

        private void BtnBeginUpgrade_Click(object sender, RoutedEventArgs e)
        {
            // File.Exists returns false for a null path, so this also covers the case where no
            // file was ever chosen.
            if (!File.Exists(firmwareLocation?.FullName))
            {
                MainWindow.Current.MessageBoxPanel.ShowMessageBox(
                    "No Firmware Selected",
                    "A firmware file has not been selected.\rPlease choose an image file before proceeding to upgrade."
                );
                return;
            }

            // An invalid image was already reported when it was chosen, so nothing more is shown
            // here.
            if (!validFirmwareFile) return;

            if (scanControl.dgDevices.Items.Count > 0)
            {
                DevicesToUpgrade = new List<ScanUserControl.DataGridDevice>();
                foreach (ScanUserControl.DataGridDevice device in scanControl.DiscoveredDevices)
                {
                    // Every discovered device, checked or not, has its upgrade state reset, so
                    // stale results from an earlier batch do not show.
                    device.Upgrade_Successful = ScanUserControl.ProgressState.Queued;
                    device.Upgrade_Ended = false;
                    device.Upgrade_Started = false;
                    if (device.IsChecked)
                    {
                        // A separate copy is queued. The chained assignments reset the stage
                        // columns and status on both the copy and the original, and the copy's
                        // Upgrade_* changes flow back through
                        // DevicesToUpgradeItem_PropertyChanged.
                        ScanUserControl.DataGridDevice selectedDevice = new ScanUserControl.DataGridDevice()
                        {
                            Building = device.Building,
                            Firmware = device.Firmware,
                            Floor = device.Floor,
                            ID = device.ID,
                            IP = device.IP,
                            IsChecked = device.IsChecked,
                            MAC = device.MAC,
                            Model = device.Model,
                            Room = device.Room,
                            Site = device.Site,
                            Status = device.Status = string.Empty,
                            Type = device.Type,
                            Percentage = device.Percentage = 0,
                            _01_UpgradeStarted = device._01_UpgradeStarted = (int)ScanUserControl.ProgressState.Queued,
                            _02_PreparingFile = device._02_PreparingFile = (int)ScanUserControl.ProgressState.Queued,
                            _03_TransferringFile = device._03_TransferringFile = (int)ScanUserControl.ProgressState.Queued,
                            _04_VerifyingFile = device._04_VerifyingFile = (int)ScanUserControl.ProgressState.Queued,
                            _05_UpgradingDevice = device._05_UpgradingDevice = (int)ScanUserControl.ProgressState.Queued,
                            _06_RebootingDevice = device._06_RebootingDevice = (int)ScanUserControl.ProgressState.Queued,
                            _07_Complete = device._07_Complete = (int)ScanUserControl.ProgressState.Queued,
                            Upgrade_Ended = device.Upgrade_Ended,
                            Upgrade_Started = device.Upgrade_Started,
                            Upgrade_Successful = device.Upgrade_Successful
                        };
                        DevicesToUpgrade.Add(selectedDevice);

                        selectedDevice.PropertyChanged += DevicesToUpgradeItem_PropertyChanged;
                    }
                }

                if (DevicesToUpgrade.Count > 0)
                {
                    // Sorting by IP decides the order devices are taken from the queue;
                    // endedUpgrades and the stage handler index into this sorted list, so the sort
                    // has to come first.
                    var sortedDevices = DevicesToUpgrade.OrderBy(o => Helper.ToLongIpAddressString(o.IP.ToString()));
                    DevicesToUpgrade = sortedDevices.ToList();

                    // One device per model; the mixed-model check applies only to images that are
                    // not soltedex, so a soltedex image may be sent to several models at once. A
                    // null FirmwareInfo makes the comparison false.
                    var distinctModels = DevicesToUpgrade.GroupBy(d => d.Model)
                        .Select(group => group.First());
                    if (firmwareInfo?.IsSoltedex == false && (distinctModels.Count() > 1))
                    {
                        MainWindow.Current.MessageBoxPanel.ShowMessageBox(
                            "Different Models Selected",
                            "When performing a batch upgrade only multiple of the same type of device can be upgraded at the same time.\rPlease select only devices of the same model before trying the upgrade."
                        );
                        return;
                    }

                    SetProgressBar(0);
                    // One zero per device, e.g. 3 devices give [0, 0, 0].
                    endedUpgrades = new List<int>(new int[DevicesToUpgrade.Count]);
                    ShowLoading();
                    // Cancel only affects queued devices, so it is hidden when a single device is
                    // upgraded.
                    btnCancelUpgrade.Visibility = (DevicesToUpgrade.Count == 1) ? Visibility.Collapsed : Visibility.Visible;
                    // Async void: it runs until its first await and then returns, so the lines
                    // below run before any slot is filled.
                    ProcessBatchUpgrade();

                    scanControl.DisableScanButton();
                    scanControl.ShowUpgradeStages();
                    scanControl.ApplyFilterForIsChecked();
                    scanControl.ApplyGroupFilter();

                    // Twenty-four units per device, e.g. 2 devices give a maximum of 48, against
                    // which the summed stage values in endedUpgrades are measured.
                    upgradeProgress.Maximum = DevicesToUpgrade.Count * 24;
                }
                else
                {
                    MainWindow.Current.MessageBoxPanel.ShowMessageBox(
                        "No Devices Selected",
                        "No devices have been selected for batch upgrade.\rPlease select at least one device before trying the upgrade."
                    );
                }
            }
            else
            {
                MainWindow.Current.MessageBoxPanel.ShowMessageBox(
                    "No Devices Found",
                    "No devices have been found on the network.\rTry rescanning the network for devices and try again."
                );
            }
        }

        /// <summary>
        /// Mirrors the three Upgrade_* flags from a queued copy back to the scanned device with the
        /// same MAC address, so the scan grid's filters see the live state.
        /// </summary>
        private void DevicesToUpgradeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ScanUserControl.DataGridDevice device = sender as ScanUserControl.DataGridDevice;
            if (e.PropertyName == "Upgrade_Successful")
            {
                scanControl.DiscoveredDevices.FirstOrDefault(x => x.MAC == device.MAC).Upgrade_Successful = device.Upgrade_Successful;
            }
            
            if (e.PropertyName == "Upgrade_Started")
            {
                scanControl.DiscoveredDevices.FirstOrDefault(x => x.MAC == device.MAC).Upgrade_Started = device.Upgrade_Started;
            }

            if (e.PropertyName == "Upgrade_Ended")
            {
                scanControl.DiscoveredDevices.FirstOrDefault(x => x.MAC == device.MAC).Upgrade_Ended = device.Upgrade_Ended;
            }
        }

        /// <summary>
        /// Animates from the current value to the target over 250 ms; the target is a raw value
        /// compared against upgradeProgress.Maximum, despite the parameter name.
        /// </summary>
        public void SetProgressBar(int percent)
        {
            DoubleAnimation anim = new DoubleAnimation
            {
                From = upgradeProgress.Value,
                To = percent,
                Duration = new Duration(TimeSpan.FromMilliseconds(250)),
                EasingFunction = new CircleEase(),
            };

            upgradeProgress.BeginAnimation(ProgressBar.ValueProperty, anim);
        }

        /// <summary>
        /// Locks every input that could change the batch while it runs, disables the main window's
        /// back button and shows the loading overlay; HideLoading undoes each of these steps.
        /// </summary>
        public void ShowLoading()
        {
            cbMaxUpgradeSlots.IsEnabled = txtFirmwareFile.IsEnabled = txtIpAddress1.IsEnabled = txtIpAddress2.IsEnabled = txtIpAddress3.IsEnabled =
                txtIpAddress4.IsEnabled = txtIpAddress5.IsEnabled = btnAddRange.IsEnabled =
                btnBeginUpgrade.IsEnabled = btnBrowse.IsEnabled = false;
            spFirmware.Visibility = spIpRange.Visibility = Visibility.Collapsed;
            MainWindow.Current.IsLoading = true;
            MainWindow.Current.DisableBackButton();
            scanControl.IsContextMenuEnabled = false;
            scanControl.ShowHideColumn(0, Visibility.Collapsed);
            txtLoadingMsg.Text = "Upgrade in progress...\r\nPlease do not close this window";
            loadingBg.Visibility = Visibility.Visible;
            loadingControl.Start();
        }

        public void HideLoading()
        {
            txtFirmwareFile.IsEnabled = txtIpAddress1.IsEnabled = txtIpAddress2.IsEnabled = txtIpAddress3.IsEnabled =
                txtIpAddress4.IsEnabled = txtIpAddress5.IsEnabled = btnAddRange.IsEnabled = 
                btnBrowse.IsEnabled = btnBeginUpgrade.IsEnabled = true;
            
            // The slot combo box is re-enabled only for the AuthUser.Soltedex login, as in
            // PopulateMaxSlots.
            cbMaxUpgradeSlots.IsEnabled = (StaticVariables.UserLogin == AuthUser.Soltedex) ? true : false;
            spFirmware.Visibility = spIpRange.Visibility = Visibility.Visible;
            MainWindow.Current.IsLoading = false;
            MainWindow.Current.EnableBackButton();
            scanControl.IsContextMenuEnabled = true;
            scanControl.ShowHideColumn(0, Visibility.Visible);
            loadingControl.Stop();
            loadingBg.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Prepares everything shared by all slots (file chunks, the adb path, the extracted
        /// upgradeservice binary and the ORC-4T flag) and then runs the scheduling loop. The loop
        /// ends only when every queued device has Upgrade_Ended set, either by the End stage
        /// handler or by cancellation.
        /// </summary>
        private async void ProcessBatchUpgrade()
        {
            _cancellationToken = false;
            lblFirmwareStatus.Content = "Upgrade Started...";

            string soltedexPath = AppDomain.CurrentDomain.BaseDirectory;
            string firmwareFileLocation = firmwareLocation.FullName;

            // The whole image is read once; the chunk list built on a worker thread is passed to
            // every slot's Init.
            byte[] fileBytes = File.ReadAllBytes(firmwareLocation.FullName);
            List<List<byte>> chunks = new List<List<byte>>();
            int _maxTransferSize = 65527;
            await Task.Run(async () => chunks = await UpgradeProcess.SplitToSublists(fileBytes, _maxTransferSize));

            bool soltedexUpgradeService = false;
            bool isOrcOldFirmware = false;
            try
            {
                // Failures in preparing adb are ignored; the preparation steps below then fail
                // inside their own try blocks and the upgrade still goes ahead.
                await ExtractAdb();
            }
            catch { }

            using (ZipArchive archive = ZipFile.OpenRead(firmwareLocation.FullName))
            {
                List<string> entries = new List<string>();
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    entries.Add(entry.FullName);
                }

                try
                {
                    // Any earlier copy is removed so ExtractToFile does not fail on an existing
                    // file.
                    if (File.Exists(string.Format(@"{0}\upgradeservice", soltedexPath)))
                    {
                        File.Delete(string.Format(@"{0}\upgradeservice", soltedexPath));
                    }

                    foreach (var upgradeServiceEntry in archive.Entries.Where(up => up.FullName.Equals("firmware/soltedex/bin/upgradeservice")))
                    {
                        upgradeServiceEntry.ExtractToFile(Path.Combine(soltedexPath, "upgradeservice"));
                    }

                    // Set whenever the delete and extract steps did not throw, even if the archive
                    // had no upgradeservice entry; it only decides whether the file is deleted at
                    // the end.
                    soltedexUpgradeService = true;
                }
                catch
                {
                }

                if (entries.Contains("firmware/dnake/bin/build.prop"))
                {
                    int dnakeStats = entries.IndexOf(entries.FirstOrDefault(x => x == "firmware/dnake/bin/build.prop"));
                    using (StreamReader reader = new StreamReader(archive.Entries[dnakeStats].Open()))
                    {
                        string text = await reader.ReadToEndAsync();
                        // An image whose build.prop mentions ORC-4T is passed to every slot's Init
                        // as the old-firmware flag.
                        if (text.Contains("ORC-4T"))
                        {
                            isOrcOldFirmware = true;
                        }
                    }
                }
            }

            // Checks for a cancel pressed during preparation, before any slot started: every
            // device is marked cancelled and the screen is restored right away.
            if (_cancellationToken)
            {
                // Cancelled
                lblFirmwareStatus.Content = "Upgrade Cancelled";
                foreach(ScanUserControl.DataGridDevice device in DevicesToUpgrade)
                {
                    device.Upgrade_Successful = ScanUserControl.ProgressState.Cancelled;
                }

                scanControl.EnableScanButton();
                HideLoading();
                scanControl.ApplyGroupFilter();
                MainWindow.Current.MessageBoxPanel.ShowMessageBox(
                    "Upgrade Cancelled",
                    "The upgrade has been cancelled."
                );
            }
            else
            {
                // The slot count is fixed here, so a later change in the combo box only applies to
                // the next batch.
                UpgradeSlots = new UpgradeProcess[_maxUpgradeSlots];
                while (!DevicesToUpgrade.All(x => x.Upgrade_Ended))
                {
                    for (int i = 0; i < UpgradeSlots.Count(); i++)
                    {
                        // Each slot picks the first device, in IP order, that is still queued and
                        // not started; a device leaves this filter once it is started or marked
                        // cancelled.
                        ScanUserControl.DataGridDevice queueItem = DevicesToUpgrade.FirstOrDefault(x => x.Upgrade_Successful == ScanUserControl.ProgressState.Queued
                            && !x.Upgrade_Started);

                        // Cancel queued upgrade
                        if (_cancellationToken)
                        {
                            if (queueItem != null)
                            {
                                queueItem.Upgrade_Successful = ScanUserControl.ProgressState.Cancelled;
                                queueItem.Upgrade_Started = true;
                                queueItem._01_UpgradeStarted = (int)ScanUserControl.ProgressState.Failed;
                                queueItem.Upgrade_Ended = true;
                                scanControl.ApplyGroupFilter();
                                // If the cancelled device was the last one still running or
                                // queued, the batch is summed up here, because no End stage will
                                // arrive for it.
                                if (DevicesToUpgrade.All(x => x.Upgrade_Ended))
                                {
                                    EndBatchUpgrade();
                                }
                            }
                            else
                            {
                                // Nothing is left to cancel; the loop keeps polling until the
                                // running slots report End.
                                txtLoadingMsg.Text = "Completing Previous Upgrades...\r\nPlease do not close this window";
                            }
                        }

                        // A free slot takes the picked device unless it was just cancelled above.
                        if (UpgradeSlots[i] == null && queueItem != null && queueItem.Upgrade_Successful != ScanUserControl.ProgressState.Cancelled)
                        {
                            UpgradeSlots[i] = new UpgradeProcess();
                            UpgradeSlots[i].SetupStageFeedback += BatchFirmwareUpgrade_SetupStageFeedback;
                            UpgradeSlots[i].UpgradeFeedback += BatchFirmwareUpgrade_UpgradeFeedback;

                            // Marked Upgrading at once so the next slot in this pass does not pick
                            // the same device.
                            queueItem.Upgrade_Successful = ScanUserControl.ProgressState.Upgrading;

                            Version deviceVersion = null;
                            try
                            {
                                var underscoreParts = queueItem.Firmware.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                                var dotParts = queueItem.Firmware.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                                if (dotParts != null && dotParts?.Length > 2)
                                {
                                    deviceVersion = new Version(string.Format("{0}.0", underscoreParts[0]));
                                }
                                else
                                {
                                    char[] digits = queueItem.Firmware.ToCharArray();
                                    deviceVersion = new Version(string.Format("{0}.{1}.{2}.0", digits[0], digits[1], digits[2]));
                                }
                            }
                            catch { }

                            bool isOlderVersion = false;
                            if (deviceVersion != null)
                            {
                                if (queueItem.Type == DeviceType.SmartScreen)
                                {
                                    if (deviceVersion < Version.Parse("3.0.0.0") && firmwareInfo?.FileVersion >= Version.Parse("3.0.0.0"))
                                        isOlderVersion = true;
                                }
                                else if (queueItem.Type == DeviceType.EntryPanel)
                                {
                                    if (deviceVersion <= Version.Parse("1.5.1.0") && firmwareInfo?.FileVersion >= Version.Parse("1.6.0.0"))
                                        isOlderVersion = true;
                                }
                            }

                            // This = older device being upgraded to the latest firmware (Initial upgrade)
                            if (deviceVersion != null && deviceVersion < firmwareInfo?.FileVersion && isOlderVersion && firmwareInfo?.IsSoltedex == true)
                            {
                                // Device is not on firmware 3+
                                scanControl.DiscoveredDevices.FirstOrDefault(x => x.IP.ToString() == queueItem.IP.ToString()).Status = "Preparing device to accept new firmware";
                                // Connects over port 5555 and, only if the output confirms the
                                // connection, pushes the extracted upgradeservice binary to
                                // /var/bin, makes it executable, runs it and disconnects. Errors
                                // are ignored and the normal upgrade still starts.
                                try
                                {
                                    adbClient.Connect(string.Format("{0}:5555", queueItem.IP.ToString()));
                                    var output = adbClient.Output;
                                    if (output.Contains(string.Format("connected to {0}:5555\r\n", queueItem.IP.ToString())))
                                    {
                                        adbClient.Push(string.Format(@"{0}\upgradeservice", soltedexPath), "/var/bin", "-s " + queueItem.IP.ToString());
                                        adbClient.Execute("chmod 777 /var/bin/upgradeservice", "-s " + queueItem.IP.ToString(), false);
                                        adbClient.UpgradeService(queueItem.IP.ToString());
                                        adbClient.Execute("/var/bin/upgradeservice", "-s " + queueItem.IP.ToString(), false);
                                        adbClient.Disconnect(queueItem.IP.ToString());
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }
                            else if (firmwareInfo?.FileVersion >= Version.Parse("3.0.0.0") && firmwareInfo?.IsSoltedex == true && StaticVariables.UserLogin == AuthUser.Soltedex)
                            {
                                // Device is already on firmware 3+ initiate an upgrade
                                scanControl.DiscoveredDevices.FirstOrDefault(x => x.IP.ToString() == queueItem.IP.ToString()).Status = "Preparing device to accept new firmware";
                                try
                                {
                                    adbClient.Connect(string.Format("{0}:5555", queueItem.IP.ToString()));
                                    var output = adbClient.Output;
                                    if (output.Contains(string.Format("connected to {0}:5555\r\n", queueItem.IP.ToString())))
                                    {
                                        adbClient.Push(string.Format(@"{0}\upgradeservice", soltedexPath), "/var/bin", "-s " + queueItem.IP.ToString());
                                        adbClient.Execute("chmod 777 /var/bin/upgradeservice", "-s " + queueItem.IP.ToString(), false);
                                        adbClient.UpgradeService(queueItem.IP.ToString());
                                        adbClient.Execute("/var/bin/upgradeservice", "-s " + queueItem.IP.ToString(), false);
                                        adbClient.Disconnect(queueItem.IP.ToString());
                                    }
                                }
                                catch (Exception)
                                {

                                }
                            }

                            // Starts the slot's own upgrade with the shared chunk list; its stage
                            // and feedback events arrive through the handlers attached above.
                            UpgradeSlots[i].Init(queueItem.IP.ToString(),
                                                 firmwareFileLocation,
                                                 chunks,
                                                 isOrcOldFirmware);
                            UpgradeSlots[i].Begin();
                            // Set last, after Begin, so a device whose setup was cut short is
                            // never marked started.
                            queueItem.Upgrade_Started = true;
                        }
                    }

                    // The loop polls rather than waiting on the slots, so a freed slot is refilled
                    // at most five seconds after its End stage.
                    await Task.Delay(TimeSpan.FromSeconds(5));
                }

                // The extracted binary is removed after the batch, including when no entry was
                // extracted but a file of that name exists.
                if (soltedexUpgradeService || File.Exists(string.Format(@"{0}\upgradeservice", soltedexPath)))
                    File.Delete(string.Format(@"{0}\upgradeservice", soltedexPath));
            }
        }

        /// <summary>
        /// If adbClient already has an .exe path, its existing connections are dropped; otherwise
        /// the adb files are loaded into the base directory and the client is pointed at their
        /// launch path. Errors are swallowed.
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

        /// <summary>
        /// Copies a slot's status message, and its percentage when one is sent, to the scanned
        /// device whose IP matches the slot's address.
        /// </summary>
        private void BatchFirmwareUpgrade_UpgradeFeedback(object sender, UpgradeProcess.UpgradeFeedbackEventArgs e)
        {
            UpgradeProcess upgrader = sender as UpgradeProcess;
            scanControl.DiscoveredDevices.FirstOrDefault(x => x.IP.ToString() == upgrader.IpAddress).Status = e.Message;
            if (e.Percentage != null) scanControl.DiscoveredDevices.FirstOrDefault(x => x.IP.ToString() == upgrader.IpAddress).Percentage = e.Percentage.Value;
        }

        /// <summary>
        /// Maps each stage of one slot onto the seven stage columns of the matching scanned device
        /// and records the stage in endedUpgrades. After the switch, the progress bar is set to the
        /// sum of every device's latest stage value.
        /// </summary>
        private void BatchFirmwareUpgrade_SetupStageFeedback(object sender, UpgradeProcess.SetupStageFeedbackEventArgs e)
        {
            UpgradeProcess upgrader = sender as UpgradeProcess;
            Console.WriteLine(upgrader.IpAddress + ": " + e.Stage.ToString());

            ScanUserControl.DataGridDevice currentDevice = scanControl.DiscoveredDevices.FirstOrDefault(x => x.IP.ToString() == upgrader.IpAddress);
            // The index in the sorted DevicesToUpgrade list, which is also this device's position
            // in endedUpgrades.
            int index = DevicesToUpgrade.FindIndex(x => x.IP.ToString() == upgrader.IpAddress);

            // Update progress of all upgrade slot progress
            endedUpgrades[index] = (int)e.Stage;

            switch (e.Stage)
            {
                case UpgradeProcess.SetupStages.Idle:
                    break;
                case UpgradeProcess.SetupStages.Begin:
                    scanControl.ApplyGroupFilter();
                    currentDevice._01_UpgradeStarted = (int)ScanUserControl.ProgressState.Upgrading;
                    break;
                case UpgradeProcess.SetupStages.BeginFailed:
                    currentDevice._01_UpgradeStarted = (int)ScanUserControl.ProgressState.Failed;
                    break;
                case UpgradeProcess.SetupStages.Connected:
                    currentDevice._01_UpgradeStarted = (int)ScanUserControl.ProgressState.Completed;
                    break;
                case UpgradeProcess.SetupStages.ConnectedFailed:
                    currentDevice._01_UpgradeStarted = (int)ScanUserControl.ProgressState.Failed;
                    break;
                case UpgradeProcess.SetupStages.PreparingFile:
                    currentDevice._02_PreparingFile = (int)ScanUserControl.ProgressState.Upgrading;
                    break;
                case UpgradeProcess.SetupStages.PreparingFileFailed:
                    currentDevice._02_PreparingFile = (int)ScanUserControl.ProgressState.Failed;
                    break;
                case UpgradeProcess.SetupStages.PreparingFileComplete:
                    currentDevice._02_PreparingFile = (int)ScanUserControl.ProgressState.Completed;
                    break;
                case UpgradeProcess.SetupStages.Transferring:
                    currentDevice._03_TransferringFile = (int)ScanUserControl.ProgressState.Upgrading;
                    break;
                case UpgradeProcess.SetupStages.TransferFailed:
                    currentDevice._03_TransferringFile = (int)ScanUserControl.ProgressState.Failed;
                    break;
                case UpgradeProcess.SetupStages.TransferComplete:
                    currentDevice._03_TransferringFile = (int)ScanUserControl.ProgressState.Completed;
                    break;
                case UpgradeProcess.SetupStages.VerifyingFile:
                    currentDevice._04_VerifyingFile = (int)ScanUserControl.ProgressState.Upgrading;
                    break;
                case UpgradeProcess.SetupStages.VerifyFileFailed:
                    currentDevice._04_VerifyingFile = (int)ScanUserControl.ProgressState.Failed;
                    break;
                // Verification success leaves the column at Upgrading; only FirmwareCheckComplete
                // marks it Completed.
                case UpgradeProcess.SetupStages.VerifyFileComplete:
                    break;
                case UpgradeProcess.SetupStages.FirmwareCheck:
                    break;
                case UpgradeProcess.SetupStages.FirmwareCheckFailed:
                    currentDevice._04_VerifyingFile = (int)ScanUserControl.ProgressState.Failed;
                    break;
                case UpgradeProcess.SetupStages.FirmwareCheckComplete:
                    currentDevice._04_VerifyingFile = (int)ScanUserControl.ProgressState.Completed;
                    break;
                case UpgradeProcess.SetupStages.UpgradingDevice:
                    currentDevice._05_UpgradingDevice = (int)ScanUserControl.ProgressState.Upgrading;
                    break;
                case UpgradeProcess.SetupStages.UpgradingDeviceFailed:
                    currentDevice._05_UpgradingDevice = (int)ScanUserControl.ProgressState.Failed;
                    break;
                case UpgradeProcess.SetupStages.UpgradingDeviceComplete:
                    currentDevice._05_UpgradingDevice = (int)ScanUserControl.ProgressState.Completed;
                    break;
                case UpgradeProcess.SetupStages.Rebooting:
                    currentDevice._06_RebootingDevice = (int)ScanUserControl.ProgressState.Upgrading;
                    break;
                case UpgradeProcess.SetupStages.RebootFailed:
                    currentDevice._06_RebootingDevice = (int)ScanUserControl.ProgressState.Failed;
                    break;
                case UpgradeProcess.SetupStages.RebootComplete:
                    currentDevice._06_RebootingDevice = (int)ScanUserControl.ProgressState.Completed;
                    break;
                case UpgradeProcess.SetupStages.Complete:
                    currentDevice._07_Complete = (int)ScanUserControl.ProgressState.Completed;
                    break;
                case UpgradeProcess.SetupStages.Stopped:
                    break;
                // Frees the slot for this IP so the scheduling loop can fill it, then marks the
                // device ended.
                case UpgradeProcess.SetupStages.End:
                    for (int i = 0; i < UpgradeSlots.Length; i++)
                    {
                        if (UpgradeSlots[i] != null)
                        {
                            if (UpgradeSlots[i].IpAddress == upgrader.IpAddress)
                            {
                                UpgradeSlots[i] = null;
                                break;
                            }
                        }
                    }

                    // Assign overall progress for device
                    DevicesToUpgrade[index].Upgrade_Ended = true;
                    // Success needs all seven columns Completed; any other state, e.g. a reboot
                    // column left at Upgrading, counts as Failed.
                    if (currentDevice._01_UpgradeStarted == (int)ScanUserControl.ProgressState.Completed && currentDevice._02_PreparingFile == (int)ScanUserControl.ProgressState.Completed && currentDevice._03_TransferringFile == (int)ScanUserControl.ProgressState.Completed && currentDevice._04_VerifyingFile == (int)ScanUserControl.ProgressState.Completed
                        && currentDevice._05_UpgradingDevice == (int)ScanUserControl.ProgressState.Completed && currentDevice._06_RebootingDevice == (int)ScanUserControl.ProgressState.Completed && currentDevice._07_Complete == (int)ScanUserControl.ProgressState.Completed)
                    {
                        DevicesToUpgrade[index].Upgrade_Successful = ScanUserControl.ProgressState.Completed;
                    }
                    else
                    {
                        DevicesToUpgrade[index].Upgrade_Successful = ScanUserControl.ProgressState.Failed;
                    }
                    scanControl.ApplyGroupFilter();

                    // The device that finishes last triggers the summary.
                    if (DevicesToUpgrade.All(x => x.Upgrade_Ended))
                    {
                        EndBatchUpgrade();
                    }
                    break;
            }

            SetProgressBar(endedUpgrades.Sum());
        }

        /// <summary>
        /// Ends the batch once every device has ended, whether its upgrade ran or it was cancelled
        /// in the queue: the scan and back buttons come back and the summary is shown.
        /// </summary>
        private void EndBatchUpgrade()
        {
            scanControl.EnableScanButton();
            HideLoading();

            // Successful devices are unchecked and every other device is checked, so pressing
            // Begin again retries only the ones that did not finish.
            foreach (ScanUserControl.DataGridDevice _device in DevicesToUpgrade)
            {
                var device = scanControl.DiscoveredDevices.FirstOrDefault(x => x.IP.ToString() == _device.IP.ToString());
                if (device != null)
                {
                    if (device.Upgrade_Successful == ScanUserControl.ProgressState.Completed)
                    {
                        device.IsChecked = false;
                    }
                    else
                    {
                        device.IsChecked = true;
                    }
                }
            }

            if (DevicesToUpgrade.All(x => x.Upgrade_Successful == ScanUserControl.ProgressState.Completed))
            {
                MainWindow.Current.MessageBoxPanel.ShowMessageBox(
                    "Upgrade Success",
                    "The upgrade completed successfully."
                );
                scanControl.chkSelectAll.IsChecked = false;
                lblFirmwareStatus.Content = "Upgrade Completed";
            }
            else if (DevicesToUpgrade.All(x => x.Upgrade_Successful == ScanUserControl.ProgressState.Failed))
            {
                lblFirmwareStatus.Content = "Upgrade Failed";
                MainWindow.Current.MessageBoxPanel.ShowMessageBox(
                    "Upgrade Failed",
                    "The upgrade did not complete.\rTry upgrading the device(s) again. If this problem persists, double check all network points before contacting Soltedex for further support."
                );
            }
            else
            {
                // Every state except Completed is counted as a failure, e.g. 2 completed, 1 failed
                // and 3 cancelled give "2 completed successfully and 4 failed".
                int successCount = 0;
                int failCount = 0;
                for (int i = 0; i < DevicesToUpgrade.Count; i++)
                {
                    switch (DevicesToUpgrade[i].Upgrade_Successful)
                    {
                        case ScanUserControl.ProgressState.Completed:
                            DevicesToUpgrade[i].IsChecked = false;
                            successCount++;
                            break;
                        case ScanUserControl.ProgressState.Failed:
                            failCount++;
                            break;
                        case ScanUserControl.ProgressState.Upgrading:
                            failCount++;
                            break;
                        case ScanUserControl.ProgressState.Queued:
                            failCount++;
                            break;
                        case ScanUserControl.ProgressState.Cancelled:
                            failCount++;
                            break;
                    }
                }

                lblFirmwareStatus.Content = "Upgrade Completed with Failures";
                MainWindow.Current.MessageBoxPanel.ShowMessageBox(
                    "Upgrade Completed with Failures",
                    string.Format("The upgrade did not fully complete, {0} completed successfully and {1} failed to upgrade.\rTry upgrading the device(s) that did not upgrade again. If this problem persists, double check all network points before contacting Soltedex for further support.", successCount, failCount)
                );
            }
        }

        /// <summary>
        /// Checks every discovered device whose IP lies in the range given by the first three
        /// octets and a start and end value for the last octet, e.g. 192.168.1 with 10 and 12
        /// checks .10, .11 and .12. Start equal to end checks one address; devices not found are
        /// skipped.
        /// </summary>
        private void BtnAddRange_Click(object sender, RoutedEventArgs e)
        {
            // Check if ip is set
            if (string.IsNullOrEmpty(txtIpAddress1.Text) ||
                string.IsNullOrEmpty(txtIpAddress2.Text) ||
                string.IsNullOrEmpty(txtIpAddress3.Text) ||
                string.IsNullOrEmpty(txtIpAddress4.Text) ||
                string.IsNullOrEmpty(txtIpAddress5.Text))
            {
                MainWindow.Current.MessageBoxPanel.ShowMessageBox(
                    "IP Address Range Input",
                    "An IP Address has not been set. \rPlease enter an IP Address and range."
                );
                return;
            }

            // Check if begin range is smaller than end range
            if (Convert.ToByte(txtIpAddress4.Text) > Convert.ToByte(txtIpAddress5.Text))
            {
                MainWindow.Current.MessageBoxPanel.ShowMessageBox(
                    "IP Address Range Error",
                    "IP Address begin range must be less than ended range.\rPlease enter a valid IP Address range."
                );
                return;
            }

            // The start address goes in first, so the loop below begins at start + 1.
            List<IPAddress> ipRange = new List<IPAddress>
            {
                new IPAddress(new byte[] {
                    Convert.ToByte(txtIpAddress1.Text),
                    Convert.ToByte(txtIpAddress2.Text),
                    Convert.ToByte(txtIpAddress3.Text),
                    Convert.ToByte(txtIpAddress4.Text)
                })
            };
            for (int i = Convert.ToByte(txtIpAddress4.Text) + 1; i <= Convert.ToByte(txtIpAddress5.Text); i++)
            {
                ipRange.Add(new IPAddress(new byte[]{
                    Convert.ToByte(txtIpAddress1.Text),
                    Convert.ToByte(txtIpAddress2.Text),
                    Convert.ToByte(txtIpAddress3.Text),
                    Convert.ToByte((byte)i)
                }));
            }

            for (int i = 0; i < ipRange.Count; i++)
            {
                if (scanControl.DiscoveredDevices.FirstOrDefault(x => x.IP.ToString() == ipRange[i].ToString()) != null)
                {
                    scanControl.DiscoveredDevices.FirstOrDefault(x => x.IP.ToString() == ipRange[i].ToString()).IsChecked = true;
                }
            }
        }

        private void CbMaxUpgradeSlots_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against SelectionChanged firing before the combo box field is set or while
            // nothing is selected; the combo box holds boxed ints, so the cast is direct.
            if (cbMaxUpgradeSlots != null && cbMaxUpgradeSlots.SelectedItem != null)
            {
                _maxUpgradeSlots = (int)cbMaxUpgradeSlots.SelectedItem;
            }
        }

        /// <summary>
        /// Only sets the flag; running slots carry on, and the scheduling loop cancels still-queued
        /// devices on its following passes.
        /// </summary>
        private void BtnCancelUpgrade_Click(object sender, RoutedEventArgs e)
        {
            _cancellationToken = true;
            txtLoadingMsg.Text = "Cancelling Queued Upgrade...\r\nPlease do not close this window";
        }
    }
}
