/*
 * Lets a user describe a run of screens by site, building, floor, a start and end room and,
 * optionally, a static address range, and turns that into a list of ScreenLocalSettings with one
 * entry per room. Reset fills the deployment and smart-home pickers from the caller's lists and
 * clears the inputs. The selection and address handlers keep the end-octet box in step with the
 * room span. The save handler validates the inputs, copies them into the public properties through
 * PopulateVariable, builds the batch, and rejects it if any room or static address already exists
 * in GlobalVariables.ProvisionListItems; a caller reads BulkList once BulkDialogResult is true.
 */
using CyvoVel.Auto_Provisioning.Smart;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace CyvoVel.Auto_Provisioning.Screen_Controls
{
    /// <summary>
    /// Interaction logic for BulkAddControl.xaml
    /// </summary>
    public partial class BulkAddControl : UserControl
    {

        /// <summary>
        /// Filled by the save handler with one entry per room. A caller should read it only when
        /// BulkDialogResult is true, since a batch rejected by the duplicate checks is still left
        /// here.
        /// </summary>
        public List<ScreenLocalSettings> BulkList { get; private set; }
        public bool BulkDialogResult { get; private set; }
        /// <summary>
        /// Set on save to the end room minus the start room, so it is one less than the number of
        /// entries built: rooms 10 to 14 give 4 and five screens.
        /// </summary>
        public int BulkCount { get; private set; }
        public bool DHCP { get; private set; }
        public IPAddress Mask { get; private set; }
        public IPAddress Gateway { get; private set; }
        public IPAddress DNS { get; private set; }
        public IPAddress StartIpRange { get; private set; }
        /// <summary>
        /// Parsed from the end-octet box in PopulateVariable, with empty text read as 0.
        /// </summary>
        public byte EndIpRange { get; private set; }

        /// <summary>
        /// Kept from Reset and looked up by description on save; the save consults them only while
        /// the matching IsDeployment or IsSmartHome flag is true.
        /// </summary>
        List<GlobalSettings> Deployments { get; set; }
        List<ConfigurationSettings> SmartHomes { get; set; }
        bool? IsDeployment { get; set; }
        bool? IsSmartHome { get; set; }

        /// <summary>
        /// Holds the site, building, floor and start room set by PopulateVariable. The save loop
        /// advances its Room once per screen, so afterwards it holds one past the end room.
        /// </summary>
        public ScreenIntercomSettings Intercom { get; private set; }
        public BulkAddControl()
        {
            InitializeComponent();
            LoadObjects();
        }
        public void Reset(bool? deployment, List<GlobalSettings> deployments, bool? smartHome, List<ConfigurationSettings> smartHomes)
        {
            IsDeployment = deployment;
            // A fresh list here means a result from an earlier batch is not handed back again.
            BulkList = new List<ScreenLocalSettings>();

            cbDeployment.Items.Clear();
            cbDeployment.Items.Add("Global");
            if (deployment == true && deployments != null)
            {
                Deployments = deployments;
                foreach (GlobalSettings d in deployments)
                {
                    cbDeployment.Items.Add(d.Description);
                }
            }

            cbSmartHome.Items.Clear();
            cbSmartHome.Items.Add("None");
            IsSmartHome = smartHome;
            if (smartHome == true && smartHomes != null)
            {
                SmartHomes = smartHomes;
                foreach (ConfigurationSettings g in smartHomes)
                {
                    cbSmartHome.Items.Add(g.Description);
                }
            }

            cbRoomEnd.Items.Clear();
            cbRoomEnd.IsEnabled = false;
            BulkDialogResult = false;
            cbRoomStart.SelectedIndex = cbRoomEnd.SelectedIndex = cbFloor.SelectedIndex = cbBuilding.SelectedIndex = cbSite.SelectedIndex = -1;
            txtNetworkIp4.Text = "0";
            networkDns.IpAddress_ToString = "0.0.0.0";
            networkGateway.IpAddress_ToString = "0.0.0.0";
            networkIp.IpAddress_ToString = "0.0.0.0";
            networkMask.IpAddress_ToString = "0.0.0.0";
        }
        /// <summary>
        /// Fills the fixed pickers once at construction: sites 1 to 99, buildings 0 to 999, floors
        /// 0 to 98 and start rooms 1 to 99. The end-room picker is filled later from the chosen
        /// start.
        /// </summary>
        private void LoadObjects()
        {
            for (int d = 1; d <= 99; d++) { cbSite.Items.Add(d); }
            for (int b = 0; b <= 999; b++) { cbBuilding.Items.Add(b); }
            for (int d = 0; d <= 98; d++) { cbFloor.Items.Add(d); }
            for (int d = 1; d <= 99; d++) { cbRoomStart.Items.Add(d); }
        }
        /// <summary>
        /// Setting Handled cancels the keystroke, so only text that Helper.IsIpAddressTextAllowed
        /// accepts reaches the box.
        /// </summary>
        private void IpAddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Helper.IsIpAddressTextAllowed(sender as TextBox, e.Text);
        }
        /// <summary>
        /// Checks the inputs in a fixed order and stops at the first failure with a message. Only a
        /// batch that passes every check, including the duplicate checks against the provision
        /// list, sets BulkDialogResult to true.
        /// </summary>
        private void btnBulkSave_Click(object sender, RoutedEventArgs e)
        {
            // Cleared first so that every early return below leaves the result false.
            BulkDialogResult = false;

            /* Deployment ID */
            if (cbDeployment.SelectedIndex == -1)
            {
                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Deployment Parameter Error", "'Deployment ID' must be contain a value.");
                return;
            }
            /* Smart Home */
            if (cbSmartHome.SelectedIndex == -1)
            {
                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Deployment Parameter Error", "'Deployment ID' must be contain a value.");
                return;
            }

            /* Site */
            if (cbSite.SelectedIndex == -1)
            {
                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Site Parameter Error", "'Site' must be contain a value.");
                return;
            }

            /* Building */
            if (cbBuilding.SelectedIndex == -1)
            {
                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Building Parameter Error", "'Building' must be contain a value.");

                return;
            }

            /* Floor */
            if (cbFloor.SelectedIndex == -1)
            {
                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Floor Parameter Error", "'Floor' must be contain a value.");

                return;
            }

            /* Room */
            if (cbRoomStart.SelectedIndex == -1)
            {
                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Room Start Parameter Error", "'Room Start Number' must be contain a value.");

                return;
            }

            /* Room 2 */
            if (cbRoomEnd.SelectedIndex == -1)
            {
                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Room End Parameter Error", "'Room End Number' must be contain a value.");

                return;
            }

            /* Room Smaller */
            if (Convert.ToInt32(cbRoomStart.Text) >= Convert.ToInt32(cbRoomEnd.Text))
            {
                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Bulk Room Error", "'Start Room number' must be smaller then 'End number'.");

                return;
            }


            // The address checks apply only to a static batch; with DHCP on, the fields sit at
            // zero and are skipped.
            if (chkDhcp.IsChecked.Value == false)
            {
                byte[] startIP = networkIp.IpAddress.GetAddressBytes();
                if (!CheckIp(startIP[0].ToString(), startIP[1].ToString(), startIP[2].ToString(), startIP[3].ToString()))
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Bulk IP Error", "'IP Address' must be contain a value.");
                    return;
                }
                if (string.IsNullOrEmpty(txtNetworkIp4.Text) || string.IsNullOrWhiteSpace(txtNetworkIp4.Text))
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Bulk IP End Range Error", "'IP Address End Range' must be contain a value.");
                    return;
                }

                // The end octet must lie above the start address's last octet: with a start of .20
                // an end of 24 passes, while an end of 20 or less is rejected.
                if (startIP[3] >= Convert.ToInt32(txtNetworkIp4.Text))
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Bulk IP Error", "'Start' IP Address must be larger then 'End' range.");

                    return;
                }

                // The end byte is an address's last octet, so the room span must keep it at 255 or
                // below.
                if (Convert.ToInt32(txtNetworkIp4.Text) > 255)
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Bulk IP End Range Error", "'IP Address End Range' cannot be more than 255.");
                    return;
                }


                byte[] mask = networkMask.IpAddress.GetAddressBytes();
                if (!CheckIp(mask[0].ToString(), mask[1].ToString(), mask[2].ToString(), mask[3].ToString()))
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Bulk Mask Error", "'Mask' must be contain a value.");
                    return;
                }

                byte[] gateway = networkGateway.IpAddress.GetAddressBytes();
                if (!CheckIp(gateway[0].ToString(), gateway[1].ToString(), gateway[2].ToString(), gateway[3].ToString()))
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Bulk Gateway Error", "'Gateway' must be contain a value.");
                    return;
                }

                byte[] dns = networkDns.IpAddress.GetAddressBytes();
                if (!CheckIp(dns[0].ToString(), dns[1].ToString(), dns[2].ToString(), dns[3].ToString()))
                {
                    AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Bulk DNS Error", "'DNS' must be contain a value.");
                    return;
                }
            }

            // The span drives an inclusive loop, so rooms 10 to 14 give a count of 4 and five
            // screens, for rooms 10, 11, 12, 13 and 14.
            BulkCount = Convert.ToInt32(cbRoomEnd.Text) - Convert.ToInt32(cbRoomStart.Text);
            PopulateVariable();

            // The start address's bytes are changed in place as the loop runs, and each screen's
            // IP is the dotted text of those bytes at that moment.
            byte[] address = StartIpRange.GetAddressBytes();
            BulkList = new List<ScreenLocalSettings>();
            System.Random r = new System.Random();
            for (long i = 0; i <= BulkCount; i++)
            {
                // Random.Next excludes its upper bound, so each code lies between 100000 and
                // 999998; one generator serves the whole batch.
                int SyncCode = r.Next(100000, 999999);

                /* Hardware Settings */
                ScreenLocalSettings s = new ScreenLocalSettings
                {
                    /* Intercom Parameters */
                    Intercom = new ScreenIntercomSettings
                    {
                        Site = Intercom.Site,
                        Building = Intercom.Building,
                        Floor = Intercom.Floor,
                        Room = Intercom.Room++,
                        SyncCode = SyncCode
                    },

                    /* Network Parameters */
                    Network = new NetworkSettings
                    {
                        DHCP_Enabled = DHCP,
                        DNS = DNS.ToString(),
                        Gateway = Gateway.ToString(),
                        IP = string.Join(".", address),
                        Mask = Mask.ToString()
                    },


                    DeploymentProfileID = 0
                };


                // A named deployment is matched by its description, and the first profile with
                // that text supplies the ID. "Global" leaves the ID at 0.
                if (Deployments != null && Deployments.Count > 0 && IsDeployment == true && cbDeployment.SelectedValue.ToString() != "Global")
                {
                    GlobalSettings g = Deployments.Find(x => x.Description == cbDeployment.SelectedValue.ToString());
                    if (g != null)
                    {
                        s.DeploymentProfileID = g.DeploymentProfileID;
                    }
                }

                // The smart-home profile uses the same lookup; "None" or no match leaves
                // ConfigurationProfileID as the new object had it.
                if (SmartHomes != null && SmartHomes.Count > 0 && IsSmartHome == true && cbSmartHome.SelectedValue.ToString() != "None")
                {
                    ConfigurationSettings sc = SmartHomes.Find(x => x.Description == cbSmartHome.SelectedValue.ToString());
                    if (sc != null)
                    {
                        s.ConfigurationProfileID = sc.ConfigurationProfileID;
                    }
                }


                BulkList.Add(s);
                if (!DHCP) address[3]++;
            }

            // A batch clashes if any entry shares site, building, floor and room with a screen
            // already in the provision list.
            IEnumerable<ScreenLocalSettings> dupes = GlobalVariables.ProvisionListItems.ScreenSettings.Where(y => BulkList.Any(z => z.Intercom.Site == y.Intercom.Site && z.Intercom.Building == y.Intercom.Building && z.Intercom.Floor == y.Intercom.Floor && z.Intercom.Room == y.Intercom.Room));
            if (dupes.Count() > 0)
            {
                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Duplicate Intercom Settings Found", "Bulk adding of Smart Screens could not continue as duplicate fields have been found. Please ensure that the bulk range does not coincide with 'Site, Building, Floor and Rooms' that are already in the provision list.");
                return;
            }
            // IP clashes compare the dotted text exactly as built in the loop; DHCP rows hold no
            // address of their own, so they are left out, as in the grids' own check.
            IEnumerable<ScreenLocalSettings> dupes2 = GlobalVariables.ProvisionListItems.ScreenSettings.Where(y => !y.Network.DHCP_Enabled && BulkList.Any(z => !z.Network.DHCP_Enabled && z.Network.IP == y.Network.IP));

            if (dupes2.Count() > 0)
            {
                AutoSetupWindow.Current.MessageBoxPanel.ShowMessageBox("Duplicate Network Settings Found", "Bulk adding of Smart Screens could not continue as duplicate fields have been found. Please ensure that the bulk range does not coincide with 'IP Addresses' already in the provision list.");
                return;
            }

            // Reached only when every check has passed; this is the signal a caller reads before
            // using BulkList.
            BulkDialogResult = true;
        }
        /// <summary>
        /// Copies the validated inputs into the public properties. The save loop then reads
        /// Intercom, DHCP and the address values from here rather than from the controls.
        /// </summary>
        private void PopulateVariable()
        {
            DHCP = (bool)chkDhcp.IsChecked;

            Intercom = new ScreenIntercomSettings
            {
                Site = Convert.ToInt32(cbSite.SelectedItem),
                Building = Convert.ToInt32(cbBuilding.SelectedItem),
                Floor = Convert.ToInt32(cbFloor.SelectedItem),
                Room = Convert.ToInt32(cbRoomStart.SelectedItem)
            };

            Mask = networkMask.IpAddress;
            Gateway = networkGateway.IpAddress;
            DNS = networkDns.IpAddress;
            StartIpRange = networkIp.IpAddress;
            EndIpRange = Convert.ToByte(string.IsNullOrEmpty(txtNetworkIp4.Text) ? "0" : txtNetworkIp4.Text);
        }
        /// <summary>
        /// Only clears the result; the last BulkList and settings stay as they were.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            BulkDialogResult = false;
        }

        /// <summary>
        /// Rebuilds the four octets into dotted text and accepts it only if IPAddress.TryParse
        /// succeeds and not every octet is zero. Any conversion error counts as invalid.
        /// </summary>
        private bool CheckIp(string ip0, string ip1, string ip2, string ip3)
        {
            bool isValid = true;
            try
            {
                /* Parse each string textbox into byte */
                byte[] ip = new byte[] { Convert.ToByte(ip0), Convert.ToByte(ip1), Convert.ToByte(ip2), Convert.ToByte(ip3) };
                /* Create string for parse */
                string ipText = string.Join(".", ip);
                /* Try Parse to check if a valid address */
                if (!IPAddress.TryParse(ipText, out _))
                {
                    isValid = false;
                }
                /* Check if all zeros are entered */
                if (ip.All(x => x == 0))
                {
                    isValid = false;
                }
            }
            catch
            {
                isValid = false;
            }
            return isValid;
        }


        /// <summary>
        /// The end list starts one above the chosen start, so any end picked is larger: a start of
        /// 10 offers 11 to 99. With no selection the start converts to 0, and 1 to 99 are offered.
        /// </summary>
        private void cbRoomStart_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            int start = Convert.ToInt32(cbRoomStart.SelectedValue);
            cbRoomEnd.Items.Clear();
            for (int d = start + 1; d <= 99; d++) { cbRoomEnd.Items.Add(d); }
            cbRoomEnd.IsEnabled = true;
            SetEndIpByte();
        }

        private void cbRoomEnd_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetEndIpByte();
        }

        private void txtNetworkIp3_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetEndIpByte();
        }

        /// <summary>
        /// Suggests the end octet for a static batch as the start address's last octet plus the
        /// room span: a start of .20 with rooms 10 to 14 gives 24. When the span is not positive,
        /// including when either room is unselected and so reads as 0, the box is set to 0.
        /// </summary>
        private void SetEndIpByte()
        {
            if (chkDhcp.IsChecked == false)
            {
                int start = Convert.ToInt32(cbRoomStart.SelectedValue);
                int end = Convert.ToInt32(cbRoomEnd.SelectedValue);


                if (start >= end)
                {
                    txtNetworkIp4.Text = "0";
                    return;
                }
                var currentIp = networkIp.IpAddress.GetAddressBytes()[3].ToString();
                string checkedIp = string.IsNullOrEmpty(currentIp) ? currentIp = "0" : currentIp;
                var currentParsed = Convert.ToInt32(checkedIp);
                var AddSub = end - start;
                int value = AddSub + currentParsed;
                txtNetworkIp4.Text = value.ToString();
            }
        }

        /// <summary>
        /// Turning DHCP on disables the address panels and zeroes their fields. Turning it off
        /// recomputes the end octet from whatever start address is shown.
        /// </summary>
        private void chkDhcp_CheckedState(object sender, RoutedEventArgs e)
        {
            spIp.IsEnabled = !chkDhcp.IsChecked.Value;
            spNetwork.IsEnabled = !chkDhcp.IsChecked.Value;
            if (chkDhcp.IsChecked.Value)
            {
                txtNetworkIp4.Text = "0";
                networkDns.IpAddress_ToString = "0.0.0.0";
                networkGateway.IpAddress_ToString = "0.0.0.0";
                networkIp.IpAddress_ToString = "0.0.0.0";
                networkMask.IpAddress_ToString = "0.0.0.0";
            }
            else
            {
                SetEndIpByte();
            }
        }

        /// <summary>
        /// Copies the first three octets of the new start address into the three copy boxes. It
        /// then recomputes the end octet, which depends on the start's last octet.
        /// </summary>
        private void networkIp_IpAddressUpdated(object sender, VelraVia.IpAddressControl.IpAddressEventArgs e)
        {
            byte[] ip = e.IP.GetAddressBytes();
            txtNetworkIp0_Copy.Text = ip[0].ToString();
            txtNetworkIp1_Copy.Text = ip[1].ToString();
            txtNetworkIp2_Copy.Text = ip[2].ToString();
            SetEndIpByte();
        }

        private void CbFloor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
