/*
 * A WPF control that collects a firmware image path and a four-part IP address, then raises events
 * for a host to run the upgrade. Browsing stores the chosen file in FirmwareLocation and raises
 * FileAdded with its path. The FirmwareInfo setter shows that path and version data, so
 * FirmwareLocation must be set first. Clicking Flash checks both inputs, resets the seven stage
 * displays, raises SetPreviousError with Idle and then BeginUpgrade. The host reports progress
 * through SetProgressBar, UpdateFirmwareStatusLabel and IsEnabled_Buttons.
 */
namespace CyvoVel.Upgrade_Controls {
    using CyvoVel.Upgrade;
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public partial class SingleUpgradeInputFields : UserControl
    {
        /// <summary>
        /// Replaced by a new dialog on each Browse click.
        /// </summary>
        Microsoft.Win32.OpenFileDialog openFileDialog;
        private FirmwareVersion firmwareInfo;
        private FileInfo firmwareLocation;

        public FirmwareVersion FirmwareInfo
        {
            get { return firmwareInfo; }
            // A non-null value reads firmwareLocation.FullName and Name, so FirmwareLocation must
            // be set before this is assigned.
            set
            {
                firmwareInfo = value;
                if (value == null)
                {
                    txtFirmwareFile.Text  = "Invalid Soltedex Firmware File";
                    txtFirmwareFile.ToolTip = null;
                }
                else if (value.BuildDate.HasValue)
                {
                    txtFirmwareFile.Text = firmwareLocation.FullName;
                    txtFirmwareFile.ToolTip = $"{firmwareLocation.Name}{Environment.NewLine}[v{value.FileVersion.ToString(3)}b{ value.BuildDate.Value.ToString("ddMMyyyy")}]";
                }
                else
                {
                    txtFirmwareFile.Text = firmwareLocation.FullName;
                    txtFirmwareFile.ToolTip = $"{firmwareLocation.Name}{Environment.NewLine}[v{value.FileVersion.ToString(3)}]";
                }
            }
        }

        public FileInfo FirmwareLocation
        {
            get { return firmwareLocation; }
            set
            {
                firmwareLocation = value;
            }
        }

        public class UpgradeParams
        {
            public string Filename { get; set; }
            public string IpAddress { get; set; }
            public UpgradeParams()
            {
            }

            public UpgradeParams(string Filename, string IpAddress)
            {
                this.Filename = Filename;
                this.IpAddress = IpAddress;
            }
        }

        /// <summary>
        /// Raised with SetupStages.Idle just before BeginUpgrade, so the host can clear any error
        /// left from the previous attempt.
        /// </summary>
        public event EventHandler<UpgradeProcess.SetupStages> SetPreviousError;
        public event EventHandler<UpgradeParams> BeginUpgrade;

        protected virtual void OnSetPreviousError(UpgradeProcess.SetupStages e)
        {
            SetPreviousError?.Invoke(this, e);
        }

        protected virtual void OnBeginUpgrade(UpgradeParams e)
        {
            BeginUpgrade?.Invoke(this, e);
        }

        public event EventHandler<string> FileAdded;

        protected virtual void OnFileAdded(string e)
        {
            FileAdded?.Invoke(this, e);
        }

        public SingleUpgradeInputFields()
        {
            this.InitializeComponent();
        }


        public void UpdateIpAddress(string ip)
        {
            // Whitespace-only or empty input leaves the four boxes unchanged.
            if (string.IsNullOrEmpty(ip) || string.IsNullOrWhiteSpace(ip)) return;
            string[] octets = ip.Split(new char[] { '.' });
            if (octets != null && octets.Length == 4)
            {
                this.txtIpAddress1.Text = octets[0];
                this.txtIpAddress2.Text = octets[1];
                this.txtIpAddress3.Text = octets[2];
                this.txtIpAddress4.Text = octets[3];
            }
        }

        public void UpdateFirmwareStatusLabel(string text)
        {
            lblFirmwareStatus.Content = text;
        }

        public void IsEnabled_Buttons(bool isEnabled)
        {
            // Chained assignment gives the Browse and Flash buttons and all four IP boxes the same
            // enabled state.
            this.btnBrowse.IsEnabled = this.btnFlash.IsEnabled = this.txtIpAddress1.IsEnabled = this.txtIpAddress2.IsEnabled =
                this.txtIpAddress3.IsEnabled = this.txtIpAddress4.IsEnabled = isEnabled;
        }

        public void SetProgressBar(int percent)
        {
            // Starts at the bar's current value and eases to percent over 250 ms. A later call
            // starts from wherever the previous animation has reached.
            DoubleAnimation da = new DoubleAnimation()
            {
                From = upgradeProgress.Value,
                To = percent,
                Duration = new Duration(TimeSpan.FromMilliseconds(250)),
                EasingFunction = new CircleEase()
            };

            upgradeProgress.BeginAnimation(ProgressBar.ValueProperty, da);
        }

        private void IpAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled rejects the typed text whenever the helper disallows it
            // for this box.
            e.Handled = !Helper.IsIpAddressTextAllowed(sender as TextBox, e.Text);
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            openFileDialog = new Microsoft.Win32.OpenFileDialog ()
            {
                Filter = "Image Firmware Files|*.img",
                Title = "Select an Image Firmware File"
            };

            // ShowDialog returns a nullable bool, so a cancelled or closed dialog leaves
            // FirmwareLocation unchanged.
            if (openFileDialog.ShowDialog() == true)
            {
                FirmwareLocation = new FileInfo (openFileDialog.FileName);
                // Only the path is passed on. FirmwareInfo is not assigned here.
                OnFileAdded(openFileDialog.FileName);
            }
        }

        private void BtnFlash_Click(object sender, RoutedEventArgs e)
        {
            // All four boxes must be non-empty before the firmware check runs.
            if (string.IsNullOrEmpty(txtIpAddress1.Text) || string.IsNullOrEmpty(txtIpAddress2.Text) || string.IsNullOrEmpty(txtIpAddress3.Text) || string.IsNullOrEmpty(txtIpAddress4.Text))
                MainWindow.Current.MessageBoxPanel.ShowMessageBox("IP Address Input", "An IP Address has not been set. \rPlease enter an IP Address before proceeding to upgrade.");
            else if (FirmwareLocation != null && File.Exists(FirmwareLocation.FullName))
            {
                // All seven stage indicators go back to NotStarted before the new run's events are
                // raised.
                stage1.DataContext = stage2.DataContext = stage3.DataContext = stage4.DataContext = stage5.DataContext = stage6.DataContext = stage7.DataContext = Status.NotStarted;
                OnSetPreviousError(UpgradeProcess.SetupStages.Idle);

                string ipAddress = string.Join(".", new string[] { txtIpAddress1.Text, txtIpAddress2.Text, txtIpAddress3.Text, txtIpAddress4.Text });
                OnBeginUpgrade(new UpgradeParams(FirmwareLocation.FullName,ipAddress));
            }
            else
                MainWindow.Current.MessageBoxPanel.ShowMessageBox("No Firmware Selected", "A firmware file has not been selected.\rPlease choose an image file before proceeding to upgrade.");
        }
    }
}
