/*
 * Lets the user turn on DHCP and an optional second IPv4 address, then applies them with netsh to
 * the first wired adapter that is up. The toggle buttons' Checked and Unchecked handlers set a
 * check glyph and write the DHCP and second-address properties. Those properties write back to the
 * toggles, and an equality guard ends that round trip. The apply handler checks the address, finds
 * the adapter, runs up to two netsh commands in order and reports the result in a message box.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using ObviFen;
using VelraVia;
using System.Windows;
using System.Windows.Controls;

namespace CyvoVel
{
    /// <summary>
    /// Interaction logic for NetworkAdapterPage.xaml
    /// </summary>
    public partial class NetworkAdapterPage : UserControl
    {
        bool _useExtraIp = false;
        bool _enabledDhcp = false;

        /// <summary>
        /// The field is written before tgb2ndIp is checked, so the handler that the check raises
        /// calls back with an equal value and the guard stops. Both address boxes are enabled only
        /// while a second address is in use.
        /// </summary>
        public bool UseExtraIp { 
            get { return _useExtraIp; } 
            set {
                if (_useExtraIp != value)
                {
                    _useExtraIp = value;
                    extraIp.IsEnabled = extraMask.IsEnabled = value;
                    tgb2ndIp.IsChecked = value;
                }
            } 
        }
        /// <summary>
        /// Uses the same guarded write-back as UseExtraIp, keeping tgbDhcp in step with the value.
        /// </summary>
        bool EnabledDhcp
        {
            get { return _enabledDhcp; }
            set { 
                if (_enabledDhcp!=value)
                {
                    _enabledDhcp = value;
                    tgbDhcp.IsChecked = value;
                }
            }
        }

        public NetworkAdapterPage()
        {
            InitializeComponent();
            // Leaving an octet box rebuilds the address from all four boxes, so none may be empty.
            extraIp.IpAddress_ToString = extraMask.IpAddress_ToString = "0.0.0.0";
        }

        /// <summary>
        /// The toggle handlers are the other half of the round trip with the properties: they set
        /// the glyph, then push the new state into the property.
        /// </summary>
        private void tgSelected_Checked(object sender, RoutedEventArgs e)
        {
            tgbContent.Text = "\x2714"; // Check button
            EnabledDhcp = true;
        }
        private void tgSelected_Unchecked(object sender, RoutedEventArgs e)
        {
            tgbContent.Text = "";
            EnabledDhcp = false;
        }

        private void tgSelected2Ip_Checked(object sender, RoutedEventArgs e)
        {
            tgb2ndIpContent.Text = "\x2714";     // Check button
            UseExtraIp = true;
        }
        private void tgSelected2Ip_Unchecked(object sender, RoutedEventArgs e)
        {
            tgb2ndIpContent.Text = "";
            UseExtraIp = false;
        }

        /// <summary>
        /// Sets this PC's active wired adapter to DHCP and adds the second address, through netsh.
        /// </summary>
        private void BtnNetworkApply_Click(object sender, RoutedEventArgs e)
        {
            // Addresses are checked only when a second one is used; if either check fails, the
            // adapter is left alone.
            if (UseExtraIp && (!Helpers.ValidateIPv4("IP Address", extraIp.IpAddress?.ToString()) || !Helpers.ValidateIPv4("Subnet Mask", extraMask.IpAddress?.ToString())))
                return;

            // Only the first up Ethernet interface in enumeration order is used; other adapters
            // are ignored.
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.OperationalStatus == OperationalStatus.Up && x.NetworkInterfaceType == NetworkInterfaceType.Ethernet);
            if (adapter == null)
            {
                MainWindow.Current.MessageBoxPanel.ShowMessageBox("Network Adapter", "No active wired network adapter was found.");
                return;
            }

            string output = string.Empty;
            // The && stops at the first failing command. If DHCP fails, the address is never
            // added. With DHCP off and a second address on, only the add command runs, so output
            // always holds the text of the last command run.
            bool applied = (!EnabledDhcp || RunNetsh($"interface ip set address name=\"{adapter.Name}\" source=dhcp", ref output))
                && (!UseExtraIp || RunNetsh($"interface ip add address name=\"{adapter.Name}\" addr={extraIp.IpAddress} mask={extraMask.IpAddress}", ref output));

            if (applied)
                MainWindow.Current.MessageBoxPanel.ShowMessageBox("Network Adapter", $"The settings were applied to {adapter.Name}.");
            else
                MainWindow.Current.MessageBoxPanel.ShowMessageBox("Network Adapter", $"The settings could not be applied to {adapter.Name}.\r{output.Trim()}");
        }

        /// <summary>
        /// Returns true only on exit code zero. Any exception, such as a failed start, is turned
        /// into its message and false.
        /// </summary>
        private static bool RunNetsh(string arguments, ref string output)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("netsh", arguments) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
                using (Process netsh = Process.Start(info))
                {
                    // Stdout and stderr are joined so the failure message shows whichever one
                    // netsh wrote to.
                    output = netsh.StandardOutput.ReadToEnd() + netsh.StandardError.ReadToEnd();
                    netsh.WaitForExit();
                    return netsh.ExitCode == 0;
                }
            }
            catch (System.Exception ex)
            {
                output = ex.Message;
                return false;
            }
        }
    }
}
