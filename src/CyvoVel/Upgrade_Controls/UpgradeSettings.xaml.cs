/*
 * Lets the user choose a maximum packet size and two delays from drop-down lists, and writes each
 * choice straight into shared GlobalVariables fields that other code reads. Loaded fills the lists
 * and shows the current global values. Each SelectionChanged handler stores the chosen item. The
 * default button resets all three globals and the boxes' text.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyvoVel.Upgrade_Controls
{
    /// <summary>
    /// Interaction logic for UpgradeSettings.xaml
    /// </summary>
    public partial class UpgradeSettings
    {
        public UpgradeSettings()
        {
            InitializeComponent();
            // The items are added on Loaded, not here, so the lists stay empty until the control
            // is first shown.
            Loaded += UpgradeSettings_Loaded;
            cbMaxPacket.SelectionChanged += CbMaxPacket_SelectionChanged;
            cbTimePacket.SelectionChanged += CbTimePacket_SelectionChanged;
            cbTimeAck.SelectionChanged += CbTimeAck_SelectionChanged;
            btnDefault.Click += BtnDefault_Click;
        }

        private void BtnDefault_Click(object sender, RoutedEventArgs e)
        {
            // The defaults are 65535 per packet, 2 between packets and 2000 between
            // acknowledgements. Units are not given here.
            GlobalVariables.MaxPacketSize = 65535;
            GlobalVariables.TimeDelayBetweenPackets = 2;
            GlobalVariables.TimeDelayBetweenAck = 2000;
            cbMaxPacket.Text = GlobalVariables.MaxPacketSize.ToString();
            cbTimePacket.Text = GlobalVariables.TimeDelayBetweenPackets.ToString();
            cbTimeAck.Text = GlobalVariables.TimeDelayBetweenAck.ToString();
        }

        private void CbTimeAck_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast to int relies on every item added in Loaded being an int, and on an item
            // being selected.
            GlobalVariables.TimeDelayBetweenAck = (int)cbTimeAck.SelectedValue;
        }

        private void CbMaxPacket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GlobalVariables.MaxPacketSize = (int)cbMaxPacket.SelectedValue;
        }

        private void CbTimePacket_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GlobalVariables.TimeDelayBetweenPackets = (int)cbTimePacket.SelectedValue;
        }

        private void UpgradeSettings_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again each time the control is shown; the lists are filled once.
            if (cbMaxPacket.Items.Count > 0) return;
            cbMaxPacket.Items.Add(4096);
            cbMaxPacket.Items.Add(8192);
            cbMaxPacket.Items.Add(16384);
            cbMaxPacket.Items.Add(32768);
            cbMaxPacket.Items.Add(65535);
            // This gives 0 through 10 inclusive, which is eleven items.
            for (var x = 0; x <= 10; x++) cbTimePacket.Items.Add(x);
            // Steps of 500 give nine items: 1000, 1500 and so on up to 5000.
            for (var x = 1000; x <= 5000; x += 500) cbTimeAck.Items.Add(x);

            // The current globals are written to the boxes only after the lists exist.
            cbMaxPacket.Text = GlobalVariables.MaxPacketSize.ToString();
            cbTimePacket.Text = GlobalVariables.TimeDelayBetweenPackets.ToString();
            cbTimeAck.Text = GlobalVariables.TimeDelayBetweenAck.ToString();
        }
    }
}
