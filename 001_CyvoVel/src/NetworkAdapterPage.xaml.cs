using Microsoft.Win32;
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

        public bool UseExtraIp { 
            get { return _useExtraIp; } 
            set {
                // Setting tgb2ndIp.IsChecked below raises Checked or Unchecked, whose handler
                // assigns this property again; the field is written first so that re-entry fails
                // this test and stops.
                if (_useExtraIp != value)
                {
                    _useExtraIp = value;
                    extraIp.IsEnabled = extraMask.IsEnabled = value;
                    tgb2ndIp.IsChecked = value;
                }
            } 
        }
        bool EnabledDhcp
        {
            get { return _enabledDhcp; }
            set { 
                // Same re-entry guard as UseExtraIp, since tgbDhcp's handlers write back here.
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
        }

        /// <summary>
        /// Runs whether a click or the property setter changed the toggle, so the glyph always
        /// follows it.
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

        private void BtnNetworkApply_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
