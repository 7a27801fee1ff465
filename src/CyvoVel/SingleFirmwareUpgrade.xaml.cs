/*
 * Reads a firmware zip chosen in the input fields, pulls its version out of a version.xml entry,
 * and starts an upgrade of the device picked in the scan grid. When the upgrade starts, it decides
 * whether the device first needs a helper service pushed over adb, then hands the file to
 * UpgradeProcess. The selected device supplies the IP, the device type and the current version
 * that the patch decision compares against the file's version. validFirmwareFile gates the
 * upgrade: each file load clears it, and it is set only after a version has been parsed. Stage and
 * progress events from UpgradeProcess drive the seven stage indicators, the scan and input
 * buttons, and the final success or failure message.
 */
using Newtonsoft.Json.Linq;
using static ObviFen.DnakeHeartbeat;
using CyvoVel.Upgrade;
using CyvoVel.Upgrade_Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using static CyvoVel.Upgrade.UpgradeProcess;

namespace CyvoVel
{
    /// <summary>
    /// Interaction logic for SingleFirmwareUpgrade.xaml
    /// </summary>
    public partial class SingleFirmwareUpgrade : UserControl
    {
        /// <summary>
        /// Last failure stage, written by the stage feedback handler and by the input fields'
        /// SetPreviousError event, and read at End to choose the failure message. This class never
        /// clears it, so it keeps its value until another failure overwrites it.
        /// </summary>
        private SetupStages previousError;
        /// <summary>
        /// Replaced by a new instance on each accepted BeginUpgrade, with its two events wired to
        /// the feedback handlers below.
        /// </summary>
        private UpgradeProcess upgrader;

        /// <summary>
        /// Cleared at the start of each file load and set only once a FileVersion has been built,
        /// so BeginUpgrade ignores a file that failed to parse.
        /// </summary>
        private bool validFirmwareFile;
        /// <summary>
        /// Version currently on the selected device. It is null when no device is selected or its
        /// firmware text can't be parsed, and then both the from/to label and the patch check are
        /// skipped.
        /// </summary>
        private Version targetVersion;

        public bool ValidFirmwareFile { get => validFirmwareFile; private set => validFirmwareFile = value; }
        public Version TargetVersion { get => targetVersion; private set => targetVersion = value; }
        /// <summary>
        /// Only SmartScreen and EntryPanel have patch rules in BeginUpgrade; other types go
        /// straight to the normal upgrade path.
        /// </summary>
        public DeviceType? TargetType { get; private set; }
        /// <summary>
        /// A single adb client shared by every preparation run; ExtractAdb sets its AdbPath once
        /// the packaged tools are unpacked.
        /// </summary>
        OrcADB adbClient = new OrcADB();

        public SingleFirmwareUpgrade()
        {
            InitializeComponent();

            // Selecting a device fills the IP, TargetType and TargetVersion, and the three input
            // field events below drive file loading, error recording and the upgrade start.
            scanControl.SelectionChanged += ScanControl_SelectionChanged;

            inputFields.BeginUpgrade += InputFields_BeginUpgrade;
            inputFields.SetPreviousError += InputFields_SetPreviousError;
            inputFields.FileAdded += InputFields_FileAdded;
        }

        /// <summary>
        /// e is the path of the chosen zip. The soltedex version.xml is looked for first, then the
        /// dnake one, and the XML is converted to JSON to read the numbers. A zip with neither
        /// entry throws into the catch, which clears FirmwareInfo and shows two messages.
        /// </summary>
        private async void InputFields_FileAdded(object sender, string e)
        {
            try
            {
                validFirmwareFile = false;

                // OpenRead throws on a missing or non-zip file, which lands in the outer catch
                // with validFirmwareFile still false.
                using (ZipArchive archive = ZipFile.OpenRead(e))
                {
                    // Names are collected in archive order, so an index found in this list is also
                    // the matching index into archive.Entries.
                    List<string> entries = new List<string>();
                    foreach (var entry in archive.Entries)
                    {
                        entries.Add(entry.FullName);
                    }

                    // Because the soltedex layout is tested first, a zip that holds both version
                    // files is treated as soltedex.
                    if (entries.Contains("firmware/soltedex/cfg/system/device/version.xml"))   // SOLTEDEX RECOGNISED
                    {
                        int soltedexVersion = entries.IndexOf(entries.FirstOrDefault(x => x == "firmware/soltedex/cfg/system/device/version.xml"));
                        using (StreamReader reader = new StreamReader(archive.Entries[soltedexVersion].Open()))
                        {
                            string xml = await reader.ReadToEndAsync();

                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(xml);
                            // SerializeXmlNode turns the root element into a property, so the
                            // version element becomes jsonVersion["version"] and its child
                            // elements become nested properties.
                            string jsonString = Newtonsoft.Json.JsonConvert.SerializeXmlNode(doc);
                            JObject jsonVersion = JObject.Parse(jsonString);

                            string format = "dd-MM-yyyy";
                            DateTime? buildDate = null;
                            // The build date is optional. A missing build_date casts to a null
                            // string and TryParseExact returns false, so buildDate stays null
                            // instead of rejecting the file; only day-month-year text with
                            // two-digit day and month and a four-digit year parses.
                            if (DateTime.TryParseExact((string)jsonVersion["version"]?["build_date"], format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime _buildDate))
                            {
                                buildDate = _buildDate;
                            }

                            try
                            {
                                inputFields.FirmwareInfo = new FirmwareVersion
                                {
                                    FileVersion = new Version($"{jsonVersion["version"]?["system"]?["major"]}.{jsonVersion["version"]?["system"]?["minor"]}.{jsonVersion["version"]?["system"]?["minor2"]}.0"),
                                    BuildDate = buildDate,
                                    IsSoltedex = true,
                                };
                                validFirmwareFile = true;
                            }
                            catch
                            {
                                // The fallback reads the numbers directly under version. If these
                                // are missing too, Version throws again and the exception reaches
                                // the outer catch, leaving the file invalid.
                                inputFields.FirmwareInfo = new FirmwareVersion
                                {
                                    FileVersion = new Version($"{jsonVersion["version"]?["major"]}.{jsonVersion["version"]?["minor"]}.{jsonVersion["version"]?["minor2"]}.0"),
                                    BuildDate = buildDate,
                                    IsSoltedex = true
                                };
                                validFirmwareFile = true;
                            }
                        }
                    }
                    else if (entries.Contains("firmware/dnake/cfg/system/device/version.xml")) // DNAKE RECOGNISED
                    {
                        // Same parsing as the soltedex branch, but without a build date and with
                        // IsSoltedex false, which keeps both RunSpecialUpgradeCommands conditions
                        // in BeginUpgrade from firing.
                        int dnakeVersion = entries.IndexOf(entries.FirstOrDefault(x => x == "firmware/dnake/cfg/system/device/version.xml"));

                        JObject jsonVersion;
                        using (StreamReader reader = new StreamReader(archive.Entries[dnakeVersion].Open()))
                        {
                            string xml = await reader.ReadToEndAsync();

                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(xml);
                            string jsonString = Newtonsoft.Json.JsonConvert.SerializeXmlNode(doc);
                            jsonVersion = JObject.Parse(jsonString);
                        }

                        try
                        {
                            inputFields.FirmwareInfo = new FirmwareVersion
                            {
                                FileVersion = new Version($"{jsonVersion["version"]?["system"]?["major"]}.{jsonVersion["version"]?["system"]?["minor"]}.{jsonVersion["version"]?["system"]?["minor2"]}.0"),
                                IsSoltedex = false
                            };
                            validFirmwareFile = true;
                        }
                        catch
                        {
                            inputFields.FirmwareInfo = new FirmwareVersion
                            {
                                FileVersion = new Version($"{jsonVersion["version"]?["major"]}.{jsonVersion["version"]?["minor"]}.{jsonVersion["version"]?["minor2"]}.0"),
                                IsSoltedex = false
                            };
                            validFirmwareFile = true;
                        }
                    }
                    else
                        throw new Exception();
                }
            }
            catch (Exception ex)
            {
                // validFirmwareFile is already false at this point, so a later BeginUpgrade does
                // nothing with this file.
                inputFields.FirmwareInfo = null;
                await MainWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Invalid Upgrade File", "The firmware image is either corrupted or not a valid firmware file, try to use another firmware file. If the problem persists, please visit the download section at http://www.support.example to download a new firmware file for your device.");
                // A second box shows the raw exception message and inner exception alongside the
                // user-facing dialog.
                System.Windows.MessageBox.Show($"{ex.Message}\r\n{ex.InnerException}", "Error Handler");
            }
        }

        /// <summary>
        /// Lets the input fields record a failure stage, which the End case later uses to choose
        /// its message.
        /// </summary>
        private void InputFields_SetPreviousError(object sender, SetupStages e)
        {
            previousError = e;
        }

        /// <summary>
        /// Runs in order: wire a new UpgradeProcess, reopen the zip, show the from/to label, run
        /// the adb preparation if needed, detect the V2 flag, and only then call Init and Begin.
        /// </summary>
        private async void InputFields_BeginUpgrade(object sender, SingleUpgradeInputFields.UpgradeParams e)
        {
            if (validFirmwareFile)
            {
                upgrader = new UpgradeProcess();
                upgrader.UpgradeFeedback += Upgrader_UpgradeFeedback;
                upgrader.SetupStageFeedback += Upgrader_SetupStageFeedback;

                bool isV2Upgrade = false;

                // Set only as the last step inside the try, so any exception, including one
                // rethrown from RunSpecialUpgradeCommands, skips Init and Begin.
                bool beginUpgrade = false;

                try
                {
                    using (ZipArchive archive = ZipFile.OpenRead(e.Filename))
                    {
                        List<string> entries = new List<string>();
                        foreach (var entry in archive.Entries)
                        {
                            entries.Add(entry.FullName);
                        }

                        inputFields.lblFirmwareStatus.Content = "";
                        if (TargetVersion != null)
                        {
                            MainWindow.Current.ShowLoading();

                            inputFields.lblFirmwareStatus.Content = $"Upgrading device from {TargetVersion.ToString()} > {inputFields.FirmwareInfo?.FileVersion.ToString()}";
                            // The two-second pause keeps the loading overlay and the from/to label
                            // visible before any work starts.
                            await Task.Delay(2000);

                            MainWindow.Current.HideLoading();
                        }

                        bool firmwareUpgradeRequiresPatch = false;
                        if (TargetVersion != null)
                        {
                            if (TargetType != null && TargetType == DeviceType.SmartScreen)
                            {
                                if (TargetVersion < Version.Parse("3.0.0.0") && inputFields.FirmwareInfo?.FileVersion >= Version.Parse("3.0.0.0")) firmwareUpgradeRequiresPatch = true;
                            }
                            else if (TargetType != null && TargetType == DeviceType.EntryPanel)
                            {
                                if (TargetVersion <= Version.Parse("1.5.1.0") && inputFields.FirmwareInfo?.FileVersion >= Version.Parse("1.6.0.0")) firmwareUpgradeRequiresPatch = true;
                            }
                        }

                        // The patch path also needs the file to be newer than the device, so a
                        // downgrade skips it. The null test on IsSoltedex guards FirmwareInfo
                        // itself before IsSoltedex is read directly.
                        if (TargetVersion != null && TargetVersion < inputFields.FirmwareInfo?.FileVersion && firmwareUpgradeRequiresPatch && inputFields.FirmwareInfo?.IsSoltedex != null && inputFields.FirmwareInfo.IsSoltedex)
                        {
                            await RunSpecialUpgradeCommands(archive, e);
                        }
                        else if ((inputFields.FirmwareInfo?.IsSoltedex ?? false) && StaticVariables.UserLogin == AuthUser.Soltedex)
                        {
                            // A soltedex file under a Soltedex login gets the preparation step
                            // whatever the two versions are.
                            await RunSpecialUpgradeCommands(archive, e);
                        }

                        // Only a dnake build.prop containing the marker sets isV2Upgrade; zips
                        // without that entry are upgraded with the flag false.
                        if (entries.Contains("firmware/dnake/bin/build.prop")) // DNAKE RECOGNISED
                        {
                            int dnakeVersion = entries.IndexOf(entries.FirstOrDefault(x => x == "firmware/dnake/bin/build.prop"));

                            using (var reader = new StreamReader(archive.Entries[dnakeVersion].Open()))
                            {
                                string buildProp = await reader.ReadToEndAsync();
                                if (buildProp.Contains("ORC-4T"))
                                {
                                    isV2Upgrade = true;
                                }
                            }
                        }

                        beginUpgrade = true;
                    }
                }
                catch (Exception)
                {
                    // Hides the overlay in case the failure happened while it was shown. The
                    // failure may come from the adb preparation as well as from the zip itself.
                    MainWindow.Current.HideLoading();
                    await MainWindow.Current.MessageBoxPanel.ShowDialogMessageBox("Error Upgrading", "The firmware image is corrupted, try to use another firmware file. If the problem persists, please visit the download section at http://www.support.example to download a new firmware file for your device.");
                }

                // Check if the initial file process was was successful
                if (beginUpgrade)
                {
                    // Runs only after the zip has been closed by the using block above.
                    upgrader.Init(e.IpAddress, e.Filename, isV2Upgrade);
                    upgrader.Begin();
                }
            }
        }

        /// <summary>
        /// Extracts the upgradeservice entry into the application directory, makes sure adb is
        /// ready, connects to the device on port 5555, pushes the service to /var/bin, makes it
        /// executable and runs it. The temporary copy is removed in finally, and exceptions
        /// propagate to BeginUpgrade.
        /// </summary>
        private async Task RunSpecialUpgradeCommands(ZipArchive archive, SingleUpgradeInputFields.UpgradeParams e)
        {
            MainWindow.Current.ShowLoading("Preparing device to accept new firmware");

            string dir = AppDomain.CurrentDomain.BaseDirectory;
            bool fileCreated = false;
            try
            {
                // ExtractToFile without the overwrite flag throws if the target exists, so any
                // leftover copy is removed first.
                if (File.Exists($@"{dir}\upgradeservice"))
                {
                    File.Delete($@"{dir}\upgradeservice");
                }

                var soltedexFiles = from up in archive.Entries
                                  where up.FullName.Equals("firmware/soltedex/bin/upgradeservice")
                                  select up;

                foreach (var soltedexFile in soltedexFiles)
                {
                    soltedexFile.ExtractToFile(Path.Combine(dir, "upgradeservice"));
                }
                // Set even when the zip has no such entry; the File.Exists test in finally covers
                // whether a copy is really there.
                fileCreated = true;

                await ExtractAdb();

                adbClient.Connect($"{e.IpAddress.ToString()}:5555");

                string adbOutput = adbClient.Output;

                // The device steps run only when the output holds this exact line, including CRLF.
                // Otherwise nothing is pushed, the method returns normally, and the main upgrade
                // still starts.
                if (adbOutput.Contains($"connected to {e.IpAddress.ToString()}:5555\r\n"))
                {
                    // "-s" with the IP picks the device by address. The push must come before
                    // chmod, and chmod before the service is run.
                    adbClient.Push($@"{dir}\upgradeservice", @"/var/bin", "-s " + e.IpAddress.ToString());
                    adbClient.Execute(@"chmod 777 /var/bin/upgradeservice", "-s " + e.IpAddress.ToString(), false);
                    adbClient.UpgradeService(e.IpAddress.ToString());
                    adbClient.Execute(@"/var/bin/upgradeservice", "-s " + e.IpAddress.ToString(), false);


                    // The disconnect happens only in this branch, after the service has been
                    // started.
                    adbClient.Disconnect(e.IpAddress.ToString());
                }

            }
            catch (Exception)
            {
                // The caller reports the failure and does not start the main upgrade.
                throw;
            }
            finally
            {
                try
                {
                    // Cleanup errors are swallowed so they can't replace an exception from the try
                    // block or fail a run that succeeded.
                    if (fileCreated || File.Exists($@"{dir}\upgradeservice"))
                        File.Delete($@"{dir}\upgradeservice");
                }
                catch
                {
                }

                // Hides the overlay shown at the start on every path, success or failure.
                MainWindow.Current.HideLoading();
            }
        }

        /// <summary>
        /// An AdbPath containing ".exe" is taken to mean the tools are already in place, and
        /// existing adb connections are dropped. Otherwise the packages are unpacked into the
        /// application directory and the client is pointed at the launch path, and a failed unpack
        /// throws an IOException to the caller.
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
                    if (!await AdbPackages.Load(dir)) throw new IOException("The adb tools could not be unpacked.");
                    adbClient.AdbPath = AdbPackages.LaunchPath;
                }
            }
            catch (Exception)
            {
                // Without adb the device cannot be prepared; the caller reports it.
                throw;
            }
        }

        /// <summary>
        /// Fills the IP and device type, then parses the device's firmware text into TargetVersion
        /// for the patch check and the from/to label.
        /// </summary>
        private void ScanControl_SelectionChanged(object sender, ScanUserControl.DataGridSelectionChanged e)
        {
            inputFields.UpdateIpAddress(e.Device.IP.ToString());
            TargetType = e.Device.Type;

            try
            {
                string[] deviceFirmwareSplit = e.Device.Firmware.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                string[] deviceFirmwareDotSplit = e.Device.Firmware.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                if (deviceFirmwareDotSplit != null && deviceFirmwareDotSplit?.Length > 2)
                {
                    TargetVersion = new Version($"{deviceFirmwareSplit[0]}.0");
                }
                else
                {
                    char[] deviceFirmwareArray = e.Device.Firmware.ToCharArray();
                    TargetVersion = new Version($"{deviceFirmwareArray[0]}.{deviceFirmwareArray[1]}.{deviceFirmwareArray[2]}.0");
                }
            }
            catch
            {
                // An unreadable version is unknown, not the previous device's.
                TargetVersion = null;
            }
        }

        private void Upgrader_SetupStageFeedback(object sender, SetupStageFeedbackEventArgs e)
        {
            // Buttons are enabled only for stages at or below Idle and at End, which depends on
            // the enum order placing all working stages above Idle.
            inputFields.IsEnabled_Buttons((e.Stage > SetupStages.Idle && e.Stage != SetupStages.End) ? false : true);

            // The scan button follows the same rule, so a different device can't be selected
            // mid-upgrade.
            if (e.Stage > SetupStages.Idle && e.Stage != SetupStages.End)
            {
                scanControl.DisableScanButton();
            }
            else
            {
                scanControl.EnableScanButton();
            }

            switch (e.Stage)
            {
                case SetupStages.Idle:
                    break;
                case SetupStages.Begin:
                    // The overlay shown here is hidden only in the End case.
                    MainWindow.Current.ShowLoading();
                    inputFields.stage1.DataContext = Status.InProgress;
                    break;
                case SetupStages.BeginFailed:
                    inputFields.stage1.DataContext = Status.Failed;
                    // Each failure case records its stage, so the End message reflects the most
                    // recent failure.
                    previousError = SetupStages.BeginFailed;
                    break;
                case SetupStages.Connected:
                    inputFields.stage1.DataContext = Status.Complete;
                    break;
                case SetupStages.ConnectedFailed:
                    inputFields.stage1.DataContext = Status.Failed;
                    previousError = SetupStages.ConnectedFailed;
                    break;
                case SetupStages.PreparingFile:
                    inputFields.stage2.DataContext = Status.InProgress;
                    break;
                case SetupStages.PreparingFileFailed:
                    inputFields.stage2.DataContext = Status.Failed;
                    previousError = SetupStages.PreparingFileFailed;
                    break;
                case SetupStages.PreparingFileComplete:
                    inputFields.stage2.DataContext = Status.Complete;
                    break;
                case SetupStages.Transferring:
                    inputFields.stage3.DataContext = Status.InProgress;
                    break;
                case SetupStages.TransferFailed:
                    inputFields.stage3.DataContext = Status.Failed;
                    previousError = SetupStages.TransferFailed;
                    break;
                case SetupStages.TransferComplete:
                    inputFields.stage3.DataContext = Status.Complete;
                    break;
                // stage4 is shared by file verification and the firmware check.
                case SetupStages.VerifyingFile:
                    inputFields.stage4.DataContext = Status.InProgress;
                    break;
                case SetupStages.VerifyFileFailed:
                    inputFields.stage4.DataContext = Status.Failed;
                    previousError = SetupStages.VerifyFileFailed;
                    break;
                // VerifyFileComplete leaves stage4 in progress; it turns complete only at
                // FirmwareCheckComplete.
                case SetupStages.VerifyFileComplete:
                    break;
                case SetupStages.FirmwareCheck:
                    break;
                case SetupStages.FirmwareCheckFailed:
                    inputFields.stage4.DataContext = Status.Failed;
                    previousError = SetupStages.FirmwareCheckFailed;
                    break;
                case SetupStages.FirmwareCheckComplete:
                    inputFields.stage4.DataContext = Status.Complete;
                    break;
                case SetupStages.UpgradingDevice:
                    inputFields.stage5.DataContext = Status.InProgress;
                    break;
                case SetupStages.UpgradingDeviceFailed:
                    inputFields.stage5.DataContext = Status.Failed;
                    previousError = SetupStages.UpgradingDeviceFailed;
                    break;
                case SetupStages.UpgradingDeviceComplete:
                    inputFields.stage5.DataContext = Status.Complete;
                    break;
                case SetupStages.Rebooting:
                    inputFields.stage6.DataContext = Status.InProgress;
                    break;
                case SetupStages.RebootFailed:
                    inputFields.stage6.DataContext = Status.Failed;
                    previousError = SetupStages.RebootFailed;
                    break;
                case SetupStages.RebootComplete:
                    inputFields.stage6.DataContext = Status.Complete;
                    break;
                case SetupStages.Complete:
                    inputFields.stage7.DataContext = Status.Complete;
                    break;
                case SetupStages.End:
                    MainWindow.Current.HideLoading();
                    // Success requires all seven stage indicators to be checked; a null IsChecked
                    // counts as unchecked, so any stage left unset leads to a failure message.
                    if ((inputFields.stage1.IsChecked ?? false) && (inputFields.stage2.IsChecked ?? false) && (inputFields.stage3.IsChecked ?? false) && (inputFields.stage4.IsChecked ?? false) && (inputFields.stage5.IsChecked ?? false) && (inputFields.stage6.IsChecked ?? false) && (inputFields.stage7.IsChecked ?? false))
                    {
                        MainWindow.Current.MessageBoxPanel.ShowMessageBox("Upgrade Success", "The upgrade completed successfully.");
                    }
                    else
                    {
                        // Only a firmware check failure gets its own message; every other recorded
                        // failure, or none, falls to the generic one.
                        switch (previousError)
                        {
                            case SetupStages.FirmwareCheckFailed:
                                MainWindow.Current.MessageBoxPanel.ShowMessageBox("Incorrect Firmware", "The firmware selected is not compatible with the device being upgraded.\rEnsure that you are using the correct firmware for the selected device and try upgrading the device again.");
                                break;
                            default:
                                MainWindow.Current.MessageBoxPanel.ShowMessageBox("Upgrade Failed", "The upgrade did not complete.\rTry upgrading the device again. If this problem persists, double check all network points before contacting Soltedex for further support.");
                                break;
                        }
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Every message updates the status label, while the progress bar moves only when a
        /// percentage is supplied.
        /// </summary>
        private void Upgrader_UpgradeFeedback(object sender, UpgradeFeedbackEventArgs e)
        {
            inputFields.UpdateFirmwareStatusLabel(e.Message);
            if (e.Percentage != null) inputFields.SetProgressBar(e.Percentage.Value);
        }
    }
}
