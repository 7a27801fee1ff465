using VelraVia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Timers;
using System.Xml;
using System.Xml.Linq;

namespace ObviFen
{
    /// <summary>
    /// Finds devices by broadcasting a discovery request on a device port and collecting the XML
    /// replies. It can also listen for DHCP heartbeats on a separate socket. Socket callbacks and
    /// timer ticks run on pool threads, so every event here is raised off the UI thread.
    /// </summary>
    public class DnakeHeartbeat
    {
        public const int SoltedexDiscoveryPort = 19899;
        public const int DnakeDiscoveryPort = 8400;

        public const string SoltedexDiscoveryCommand = "<provisioning><command>discover</command></provisioning>";

        private XElement _soltedexDiscoveryCommandXml = new XElement("provisioning",
            new XElement("command", "discover"));

        internal UdpClient udpSocketHeartbeat;
        internal UdpClient udpSocketSearch;
        protected bool stopSearch = false;
        protected bool stopListening = false;

        private string searchString;

        private UdpClient client;
        private IPEndPoint searchTarget;

        private System.Timers.Timer searchTimer;
        private System.Timers.Timer resendTimer;
        private int repeatSearch;

        public int ListenPort { get; private set; }

        /// <summary>
        /// Where discovery and device requests are sent. Null (the default) sends them to the
        /// subnet broadcast at the search port; the environment variable OBVIFEN_DISCOVERY
        /// ("address:port") or a test sets it, for example to a device stand-in on this machine.
        /// </summary>
        public static IPEndPoint DiscoveryTarget { get; set; } = IPEndPoint.TryParse(Environment.GetEnvironmentVariable("OBVIFEN_DISCOVERY") ?? string.Empty, out IPEndPoint target) ? target : null;

        /// <summary>
        /// List of devices discovered from Dnake UDP broadcast
        /// </summary>
        public List<Dictionary<string, string>> DnakeDevices { get; private set;  }

        /// <summary>
        /// Full list of devices discovered on UDP broadcast
        /// </summary>
        public List<Device> DeviceDiscovery { get; private set; }

        /// <summary>
        /// Search state variable
        /// </summary>
        public enum BroadcastState { Stopped, Failed, Started, Searching }

        /// <summary>
        /// The state setter below raises BroadcastStateChanged on every assignment, even when the
        /// value does not change.
        /// </summary>
        protected BroadcastState _broadcastState;

        /// <summary>
        /// Search state
        /// </summary>
        public BroadcastState _BroadcastState
        {
            get
            {
                return _broadcastState;
            }
            set
            {
                _broadcastState = value;
                OnBroadcastStateChanged(new BroadcastStateEventArgs { BroadcastState = value });
            }
        }

        /// <summary>
        /// UdpDiscoverClient Port
        /// </summary>
        public int SearchPort { get; private set; }

        public class BroadcastReceivedEventArgs : EventArgs
        {
            public BroadcastReceivedEventArgs(string xml)
            {
                this.xml = xml;
                this.Time = DateTime.Now;
            }

            public DateTime Time { get; set; }

            public string xml { get; set; }
        }

        public class BroadcastDeviceReceivedEventArgs : BroadcastReceivedEventArgs
        {
            public BroadcastDeviceReceivedEventArgs(string xml, Device device) : base(xml)
            {
                this.Device = device;
            }

            public Device Device { get; set; }
        }

        public class BroadcastStateEventArgs : EventArgs
        {
            public BroadcastState BroadcastState { get; set; }
        }

        public enum DiscoveryType
        {
            Dnake,
            Soltedex
        }

        public enum DeviceType
        {
            [Description("Smart Screen")]
            SmartScreen,
            [Description("Entry Panel")]
            EntryPanel,
            [Description("Unknown")]
            Unknown
        }

        public enum PanelType
        {
            [Description("Building")]
            Building,
            [Description("Global")]
            Global,
            [Description("Local")]
            Local,
            [Description("Multi")]
            Multi,
            [Description("Single Unit Building")]
            SingleUnitBuilding,
            [Description("Gate")]
            Gate,
            [Description("Parking Panel")]
            ParkingPanel
        }

        public enum ProvisionState
        {
            NotProvisioned,
            Provisioned,
            ProvisionedWithChanges,
            Unknown
        }

        /// <summary>
        /// Placement (site, building, floor, room, index) is first derived from the digits of ID.
        /// The XML parser may then overwrite it with explicit values.
        /// </summary>
        public class Device
        {
            private long _iD;

            public long ID
            {
                get
                {
                    return _iD;
                }
                // Only the branch that matches the digit count assigns fields. Fields that branch
                // leaves alone keep their previous values, so reassigning ID does not clear them.
                set
                {
                    _iD = value;

                    //5 digit ID is a Global Entry Panel
                    if (value.ToString().Length == 5)
                    {
                        // A 5-digit ID is split as one site digit plus a 4-digit index. For
                        // example, 12345 gives Site 1 and DeviceIndex 2345.
                        string deviceId = value.ToString();
                        DeviceIndex = Convert.ToInt32(deviceId.Substring(1, 4));
                        deviceId = deviceId.Remove(1, 4);
                        Site = Convert.ToInt32(deviceId);
                        Type = DeviceType.EntryPanel;
                        PanelMode = PanelType.Global;
                    }
                    else if (value.ToString().Length >= 7 && value.ToString().Length <= 9)
                    {
                        // 7 - 9 digit is a SmartScreen
                        string deviceId = value.ToString();
                        
                        //room
                        Room = Convert.ToInt32(deviceId.Substring(deviceId.Length - 2, 2));
                        // The ID is read right to left in 2-digit groups: room, then floor, then
                        // building. Whatever is left over is the site. For example, 1020304 gives
                        // Site 1, Building 2, Floor 3 and Room 4.
                        deviceId = deviceId.Remove(deviceId.Length - 2, 2);

                        //floor
                        Floor = Convert.ToInt32(deviceId.Substring(deviceId.Length - 2, 2));
                        deviceId = deviceId.Remove(deviceId.Length - 2, 2);

                        //building
                        Building = Convert.ToInt32(deviceId.Substring(deviceId.Length - 2, 2));
                        deviceId = deviceId.Remove(deviceId.Length - 2, 2);

                        //site
                        Site = Convert.ToInt32(deviceId);

                        // Floor 99 marks a building entry panel. For one, the room digits become
                        // the panel index and Floor and Room are cleared. For example, 1029905
                        // gives Site 1, Building 2 and DeviceIndex 5.
                        if (Floor == 99)
                        {
                            //Building entry panel
                            
                            Type = DeviceType.EntryPanel;
                            
                            Floor = null;
                            DeviceIndex = Room;
                            Room = null;

                            PanelMode = PanelType.Building;
                        }
                        else
                        {
                            //SmartScreen device
                            Type = DeviceType.SmartScreen;
                        }
                    }
                    else if (value.ToString().Length >= 10)
                    {
                        //10 or more digits is a Local Entry Panel

                        Type = DeviceType.EntryPanel;

                        // The split is room, floor and building (2 digits each), then a 4-digit
                        // site, and the leading digits become the index. For example, 11234010203
                        // gives DeviceIndex 1, Site 1234, Building 1, Floor 2 and Room 3.
                        string deviceId = value.ToString();
                        Room = Convert.ToInt32(deviceId.Substring(deviceId.Length - 2, 2));
                        deviceId = deviceId.Remove(deviceId.Length - 2, 2);

                        Floor = Convert.ToInt32(deviceId.Substring(deviceId.Length - 2, 2));
                        deviceId = deviceId.Remove(deviceId.Length - 2, 2);

                        Building = Convert.ToInt32(deviceId.Substring(deviceId.Length - 2, 2));
                        deviceId = deviceId.Remove(deviceId.Length - 2, 2);

                        Site = Convert.ToInt32(deviceId.Substring(deviceId.Length - 4, 4));
                        deviceId = deviceId.Remove(deviceId.Length - 4, 4);

                        // A 10-digit ID has no leading index digits and leaves DeviceIndex as it is.
                        if (deviceId.Length > 0) DeviceIndex = Convert.ToInt32(deviceId);
                        
                        PanelMode = PanelType.Local;
                    }
                    else
                    {
                        // Lengths of 6 digits or fewer than 5 set only the type, with no
                        // placement.
                        Type = DeviceType.Unknown;
                    }
                }
            }

            //
            // DHCP enable ---> 1 
            // DHCP disable ---> 0 
            //
            public bool DHCP { get; set; }

            public IPAddress IP { get; set; }

            public IPAddress Mask { get; set; }

            public IPAddress Gateway { get; set; }

            public IPAddress DNS { get; set; }

            public string MAC { get; set; }

            public DeviceType Type { get; set; }

            /// <summary>
            /// Null unless the ID decoded as an entry panel.
            /// </summary>
            public PanelType? PanelMode { get; set; }



            public string Model { get; set; }

            public string Firmware { get; set; }

            public DateTime? BuildDate { get; set; }

            public string BuildMode { get; set; }

            public string Modules { get; set; }

            public ProvisionState ProvisionState { get; set; }

            public string ProvisionID { get; set; }

            public int? Site { get; set; }

            public int? Building { get; set; }

            public int? Floor { get; set; }

            public int? Room { get; set; }

            public int? SyncCode { get; set; }

            public int? DeviceIndex { get; set; }
        }

        /// <summary>
        /// Discovery Search String Received
        /// </summary>
        public event EventHandler<BroadcastReceivedEventArgs> BroadcastReceived;

        protected virtual void OnBroadcastReceived(BroadcastReceivedEventArgs e)
        {
            if (BroadcastReceived != null)
                BroadcastReceived(this, e);
        }

        /// <summary>
        /// Discovery Device Received
        /// </summary>
        public event EventHandler<BroadcastDeviceReceivedEventArgs> BroadcastDeviceReceived;

        protected virtual void OnBroadcastDeviceReceived(BroadcastDeviceReceivedEventArgs e)
        {
            if (BroadcastDeviceReceived != null)
                BroadcastDeviceReceived(this, e);
        }

        /// <summary>
        /// Discovery State Changed
        /// </summary>
        public event EventHandler<BroadcastStateEventArgs> BroadcastStateChanged;

        protected virtual void OnBroadcastStateChanged(BroadcastStateEventArgs e)
        {
            if (BroadcastStateChanged != null)
                BroadcastStateChanged(this, e);
        }

        /// <summary>
        /// UdpDiscover Search
        /// </summary>
        /// <param name="port">UdpDiscover Port</param>
        /// <param name="searchString">Search String to Search For</param>
        private void SearchForDevices(int port = DnakeDiscoveryPort, string searchString = null)
        {
            // Every search starts with fresh DeviceDiscovery and DnakeDevices lists, so results
            // from the previous search are discarded.
            SearchPort = port;
            
            try
            {
                DeviceDiscovery = new List<Device>();
                DnakeDevices = new List<Dictionary<string, string>>();

                stopSearch = false;

                // listen for the responses
                udpSocketSearch = new UdpClient(SearchPort);
                // Receiving starts before the first send so that early replies are not missed.
                udpSocketSearch.BeginReceive(OnRecvSearch, null);

                //create the client, closing the one the previous search sent from
                client?.Close();
                client = new UdpClient();
                
                // broadcast to the subnet, unless DiscoveryTarget names another address
                searchTarget = DiscoveryTarget ?? new IPEndPoint(IPAddress.Broadcast, SearchPort);

                this.searchString = searchString;

                // A null or empty search string falls back to the Dnake discovery command.
                if (string.IsNullOrEmpty(searchString))
                {
                    Byte[] dgram = Encoding.UTF8.GetBytes(DnakeCommands.DnakeDiscoveryCommand);
                    client.SendAsync(dgram, dgram.Length, searchTarget);
                }
                else
                {
                    Byte[] dgram = Encoding.UTF8.GetBytes(searchString);
                    client.SendAsync(dgram, dgram.Length, searchTarget);
                }

                // Started is set only after the first datagram has been queued. A failure anywhere
                // above leaves the state Failed instead.
                _BroadcastState = BroadcastState.Started;
            }
            catch (Exception)
            {
                _BroadcastState = BroadcastState.Failed;
            }
        }

        /// <summary>
        /// Search UdpDiscover devices for the duration of the timeout
        /// </summary>
        /// <param name="timeout">how long to search for a device</param>
        /// <param name="discover">which kind of devices to search for</param>
        /// <param name="repeatBroadcast">repeat UdpDiscover search message every second</param>
        public void SearchForDevices(TimeSpan timeout, DiscoveryType discover, bool repeatBroadcast = true)
        {
            repeatSearch = 0;

            switch (discover)
            {
                case DiscoveryType.Dnake:
                    SearchForDevices(DnakeDiscoveryPort, DnakeCommands.DnakeDiscoveryCommand);
                    break;
                case DiscoveryType.Soltedex:
                    SearchForDevices(SoltedexDiscoveryPort, SoltedexDiscoveryCommand);
                    break;
                // An unknown type sends nothing, but the timeout timer below still runs and ends
                // with StopSearch.
                default:
                    break;
            }

            searchTimer = new System.Timers.Timer { Interval = timeout.TotalMilliseconds };

            // One resend is scheduled per whole second of the timeout, minus one for the initial
            // send. For example, 5 s gives 4 resends. The seconds are truncated, so 2.9 s gives 1,
            // and 1.9 s gives none.
            repeatSearch = (repeatBroadcast) ? ((int)timeout.TotalSeconds - 1) : 0;

            // Hook up the Elapsed event for the timer. 
            searchTimer.Elapsed += OnSearchEvent;
            // Fires once. The search ends after the timeout no matter how many replies came in.
            searchTimer.AutoReset = false;
            searchTimer.Start();

            if (repeatSearch > 0)
            {
                BeginRepeat();
            }
        }

        /// <summary>
        /// Search UdpDiscover devices for the duration of the timeout
        /// </summary>
        /// <param name="timeout">how long to search for a device</param>
        /// <param name="port">UdpDiscover Port</param>
        /// <param name="searchString">Search String to Search For</param>
        /// <param name="repeatBroadcast">repeat UdpDiscover search message every second</param>
        public void SendUdpRequest(TimeSpan timeout, int port = DnakeDiscoveryPort, string searchString = null, bool repeatBroadcast = true)
        {
            repeatSearch = 0;

            // Replies are parsed only when the port is 8400 or 19899. On any other port they are
            // just written to the debug output.
            SearchForDevices(port, searchString);

            searchTimer = new System.Timers.Timer { Interval = timeout.TotalMilliseconds };

            repeatSearch = (repeatBroadcast) ? ((int)timeout.TotalSeconds - 1) : 0;

            // Hook up the Elapsed event for the timer. 
            searchTimer.Elapsed += OnSearchEvent;
            searchTimer.AutoReset = false;
            searchTimer.Start();

            if (repeatSearch > 0)
            {
                BeginRepeat();
            }
        }

        /// <summary>
        /// Start the repeated UdpDiscover broadcast if the search is running and no repeat timer is already active.
        /// </summary>
        private void BeginRepeat()
        {
            // Repeats are started only while the search socket is open and the timeout timer is
            // still running.
            if (udpSocketSearch?.Client != null && repeatSearch > 0 && searchTimer != null && searchTimer.Enabled)
            {
                // Prevents a second repeat timer from being stacked on one that is still running.
                if (resendTimer == null || !resendTimer.Enabled)
                {
                    // Create a timer with a seconds interval.
                    resendTimer = new System.Timers.Timer { Interval = 1000 };

                    // Hook up the Elapsed event for the timer. 
                    resendTimer.Elapsed += OnRepeatSend;
                    resendTimer.AutoReset = true;
                    resendTimer.Start();
                }
            }
        }

        /// <summary>
        /// timer event for stopping all UdpDiscover searching when the timeout duration has been reached
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnSearchEvent(Object source, ElapsedEventArgs e)
        {
            // stopSearch is set before the socket closes, so the pending receive callback returns
            // without parsing.
            StopSearch();

            searchTimer.Stop();
            searchTimer.Dispose();
        }

        /// <summary>
        /// timer event for repeating the UdpDiscover broadcast every second for UdpDiscover the duration of the timeout
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnRepeatSend(Object source, ElapsedEventArgs e)
        {
            // Decrements before sending. Starting from 4, the broadcast goes out four more times
            // at about 1, 2, 3 and 4 seconds, and then the timer disposes itself.
            repeatSearch--;

            if (string.IsNullOrEmpty(searchString))
            {
                Byte[] dgram = Encoding.UTF8.GetBytes(DnakeCommands.DnakeDiscoveryCommand);
                client.SendAsync(dgram, dgram.Length, searchTarget);
            }
            else
            {
                Byte[] dgram = Encoding.UTF8.GetBytes(searchString);
                client.SendAsync(dgram, dgram.Length, searchTarget);
            }

            if (repeatSearch < 1)
            {
                resendTimer.Stop();
                resendTimer.Dispose();
            }
        }

        /// <summary>
        /// Stops all UdpDiscover search efforts
        /// </summary>
        public void StopSearch()
        {
            // Also raises BroadcastStateChanged, on the caller's thread or a timer thread.
            _BroadcastState = BroadcastState.Stopped;

            stopSearch = true;

            // Closing the socket completes the pending BeginReceive. Its EndReceive then throws,
            // and OnRecvSearch swallows that exception.
            if (udpSocketSearch != null) { udpSocketSearch.Close(); }
        }

        /// <summary>
        /// Catches any UdpDiscover search responses, passes them to the parser for the search port 
        /// and keeps listening for further responses.  
        /// </summary>
        /// <param name="res"></param>
        private void OnRecvSearch(IAsyncResult res)
        {
            try
            {
                // After StopSearch, a callback exits without calling EndReceive or re-arming,
                // which ends the receive loop.
                if (!stopSearch) 
                { 
                    // The first reply moves the state from Started to Searching. Later replies
                    // leave it unchanged and raise no event.
                    if(_BroadcastState != BroadcastState.Searching) { _BroadcastState = BroadcastState.Searching; }

                    // The endpoint is only an out target. It is overwritten with the sender's
                    // address.
                    IPEndPoint ip = new IPEndPoint(IPAddress.Any, SearchPort);
                    byte[] bytes = udpSocketSearch.EndReceive(res, ref ip);
                    string message = Encoding.UTF8.GetString(bytes);

                    Debug.WriteLine(string.Format("UDP Received on Port:[{0}] ---> {1}", this.SearchPort, message));

                    if (SearchPort == DnakeDiscoveryPort)
                    {
                        DnakeHeartBeatParser(message);
                    }
                    else if (SearchPort == SoltedexDiscoveryPort)
                    {
                        SoltedexHeartBeatParser(message);
                    }

                    // Re-arms for the next datagram. Any exception above skips this, so a single
                    // bad datagram ends receiving for this search.
                    if (udpSocketSearch.Client != null)
                    {
                        udpSocketSearch.BeginReceive(new AsyncCallback(OnRecvSearch), null);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parses a Soltedex discovery reply. It adds one Device per new MAC and raises both
        /// broadcast events for it.
        /// </summary>
        private void SoltedexHeartBeatParser(string stringToParse)
        {
            // This split only tests for a device tag. A payload without one yields a single piece
            // and is ignored.
            string[] heartbeatArray = stringToParse.Split(new string[] { "<device>", "</device>" }, StringSplitOptions.RemoveEmptyEntries);

            if (heartbeatArray.Length > 1)
            {
                // Newlines and tabs are removed and the pieces are joined into one line before XML
                // parsing.
                heartbeatArray = stringToParse.Split(new string[] { "\n", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                if (string.Join("", heartbeatArray) == "<?xml version=\"1.0\" ?>discovery")
                {
                    // A payload exactly equal to this text resets DnakeDevices. DeviceDiscovery is
                    // left as it is.
                    DnakeDevices = new List<Dictionary<string, string>>();
                }
                XmlReader reader = XmlReader.Create(new StringReader(string.Join("", heartbeatArray)));

                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);

                    XmlNodeList nodes = doc.GetElementsByTagName("device");

                    // Each device node in the payload gets a dictionary of its own.
                    Dictionary<string, string> response = new Dictionary<string, string>();

                    if (nodes.Count > 0)
                    {
                        foreach (XmlNode node in nodes)
                        {
                            response = new Dictionary<string, string>();
                            // Missing elements are stored as empty strings, so every key is always
                            // present for the lookups below.
                            response.Add("ID", (node.SelectSingleNode("id") != null) ? node.SelectSingleNode("id").InnerText : string.Empty);
                            response.Add("Site", (node.SelectSingleNode("intercom/site") != null) ? node.SelectSingleNode("intercom/site").InnerText : string.Empty);
                            response.Add("Building", (node.SelectSingleNode("intercom/building") != null) ? node.SelectSingleNode("intercom/building").InnerText : string.Empty);
                            response.Add("Floor", (node.SelectSingleNode("intercom/floor") != null) ? node.SelectSingleNode("intercom/floor").InnerText : string.Empty);
                            response.Add("Room", (node.SelectSingleNode("intercom/room") != null) ? node.SelectSingleNode("intercom/room").InnerText : string.Empty);
                            response.Add("DeviceCode", (node.SelectSingleNode("intercom/device_code") != null) ? node.SelectSingleNode("intercom/device_code").InnerText : string.Empty);
                            response.Add("PanelIndex", (node.SelectSingleNode("intercom/panel_index") != null) ? node.SelectSingleNode("intercom/panel_index").InnerText : string.Empty);
                            response.Add("SyncCode", (node.SelectSingleNode("intercom/sync") != null) ? node.SelectSingleNode("intercom/sync").InnerText : string.Empty);
                            response.Add("IP", (node.SelectSingleNode("network/ip") != null) ? node.SelectSingleNode("network/ip").InnerText : string.Empty);
                            response.Add("Mask", (node.SelectSingleNode("network/mask") != null) ? node.SelectSingleNode("network/mask").InnerText : string.Empty);
                            response.Add("Gateway", (node.SelectSingleNode("network/gateway") != null) ? node.SelectSingleNode("network/gateway").InnerText : string.Empty);
                            response.Add("DNS", (node.SelectSingleNode("network/dns") != null) ? node.SelectSingleNode("network/dns").InnerText : string.Empty);
                            response.Add("DHCP", (node.SelectSingleNode("network/dhcp") != null) ? node.SelectSingleNode("network/dhcp").InnerText : string.Empty);
                            response.Add("MAC", (node.SelectSingleNode("network/mac") != null) ? node.SelectSingleNode("network/mac").InnerText : string.Empty);
                            response.Add("Type", (node.SelectSingleNode("type") != null) ? node.SelectSingleNode("type").InnerText : string.Empty);
                            response.Add("Model", (node.SelectSingleNode("model") != null) ? node.SelectSingleNode("model").InnerText : string.Empty);
                            response.Add("Firmware", (node.SelectSingleNode("firmware") != null) ? node.SelectSingleNode("firmware").InnerText : string.Empty);
                            response.Add("BuildDate", (node.SelectSingleNode("build_date") != null) ? node.SelectSingleNode("build_date").InnerText : string.Empty);
                            response.Add("BuildMode", (node.SelectSingleNode("build_mode") != null) ? node.SelectSingleNode("build_mode").InnerText : string.Empty);
                            response.Add("Provisioned", (node.SelectSingleNode("provisioned") != null) ? node.SelectSingleNode("provisioned").InnerText : string.Empty);
                            response.Add("Provisioning_ID", (node.SelectSingleNode("provisioning_id") != null) ? node.SelectSingleNode("provisioning_id").InnerText : string.Empty);


                            // Replies without a MAC are dropped, because the MAC is the key used
                            // to detect duplicates.
                            if (!string.IsNullOrEmpty(response["MAC"])) // mandatory item
                            {
                                // Each address must have four dotted parts, each 0 to 255.
                                // Otherwise Convert throws, and the whole payload is logged and
                                // dropped. Empty Gateway or DNS text fails the same way.
                                string[] ip = response["IP"].Split('.');
                                string[] mask = response["Mask"].Split('.');
                                string[] dns = response["DNS"].Split('.');
                                string[] gateway = response["Gateway"].Split('.');

                                Device device = new Device
                                {
                                    ID = Convert.ToInt64(response["ID"]),
                                    DHCP = response["DHCP"] == "1",
                                    IP = new IPAddress(new byte[] { Convert.ToByte(ip[0]), Convert.ToByte(ip[1]), Convert.ToByte(ip[2]), Convert.ToByte(ip[3]) }),
                                    Mask = new IPAddress(new byte[] { Convert.ToByte(mask[0]), Convert.ToByte(mask[1]), Convert.ToByte(mask[2]), Convert.ToByte(mask[3]) }),
                                    Gateway = new IPAddress(new byte[] { Convert.ToByte(gateway[0]), Convert.ToByte(gateway[1]), Convert.ToByte(gateway[2]), Convert.ToByte(gateway[3]) }),
                                    DNS = new IPAddress(new byte[] { Convert.ToByte(dns[0]), Convert.ToByte(dns[1]), Convert.ToByte(dns[2]), Convert.ToByte(dns[3]) }),
                                    MAC = response["MAC"].ToUpper(),
                                    Firmware = response["Firmware"],
                                    Modules = response["Type"],
                                    Model = response["Model"],
                                    ProvisionState = (ProvisionState)Convert.ToInt32(response["Provisioned"]),
                                    ProvisionID = response["Provisioning_ID"].ToUpper(),
                                    BuildMode = response["BuildMode"],
                                };

                                DateTime parsedDateTime;

                                // BuildDate stays null when the text cannot be parsed as a date.
                                if (DateTime.TryParse(response["BuildDate"], out parsedDateTime))
                                {
                                    device.BuildDate = parsedDateTime;
                                }

                                // Explicit placement elements override the ID-derived values, but
                                // only the fields that fit the panel kind. A global panel takes
                                // only Site, and a building panel takes only Site and Building.
                                if (device.Type == DeviceType.EntryPanel)
                                {
                                    if(device.PanelMode != null)
                                    {
                                        if(device.PanelMode == PanelType.Building)
                                        {
                                            if (!string.IsNullOrEmpty(response["Site"])) device.Site = (Convert.ToInt32(response["Site"]));
                                            if (!string.IsNullOrEmpty(response["Building"])) device.Building = (Convert.ToInt32(response["Building"]));
                                        }
                                        else if (device.PanelMode == PanelType.Global)
                                        {
                                            if (!string.IsNullOrEmpty(response["Site"])) device.Site = (Convert.ToInt32(response["Site"]));
                                        }
                                        else if (device.PanelMode == PanelType.Local)
                                        {
                                            if (!string.IsNullOrEmpty(response["Site"])) device.Site = (Convert.ToInt32(response["Site"]));
                                            if (!string.IsNullOrEmpty(response["Building"])) device.Building = (Convert.ToInt32(response["Building"]));
                                            if (!string.IsNullOrEmpty(response["Floor"])) device.Floor = (Convert.ToInt32(response["Floor"]));
                                            if (!string.IsNullOrEmpty(response["Room"])) device.Room = (Convert.ToInt32(response["Room"]));
                                        }
                                    }


                                    // A non-empty panel_index overrides the index taken from the
                                    // ID for every entry panel.
                                    if (!string.IsNullOrEmpty(response["PanelIndex"])) device.DeviceIndex = (Convert.ToInt32(response["PanelIndex"]));
                                }
                                else if (device.Type == DeviceType.SmartScreen)
                                {
                                    if (!string.IsNullOrEmpty(response["Site"])) device.Site = (Convert.ToInt32(response["Site"]));
                                    if (!string.IsNullOrEmpty(response["Building"])) device.Building = (Convert.ToInt32(response["Building"]));
                                    if (!string.IsNullOrEmpty(response["Floor"])) device.Floor = (Convert.ToInt32(response["Floor"]));
                                    if (!string.IsNullOrEmpty(response["Room"])) device.Room = (Convert.ToInt32(response["Room"]));
                                    // Unlike the fields above, DeviceCode and SyncCode are
                                    // converted without an empty check, so a missing element
                                    // throws and drops the payload.
                                    device.DeviceIndex = (Convert.ToInt32(response["DeviceCode"]));
                                    device.SyncCode = (Convert.ToInt32(response["SyncCode"]));
                                }

                                // The first reply per MAC wins, compared in upper case. Repeated
                                // broadcasts bring the same devices back, and their later replies
                                // raise no events.
                                if (DeviceDiscovery.Find(x => x.MAC == response["MAC"].ToUpper()) == null)
                                {
                                    DeviceDiscovery.Add(device);
                                    DnakeDevices.Add(response);
                                    // BroadcastReceived always fires before
                                    // BroadcastDeviceReceived for the same reply.
                                    OnBroadcastReceived(new BroadcastReceivedEventArgs(string.Join("", heartbeatArray)));
                                    OnBroadcastDeviceReceived(new BroadcastDeviceReceivedEventArgs(string.Join("", heartbeatArray), device));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Parses a Dnake search reply. Only ID, IP and MAC are read, so Firmware and Model are set
        /// to empty strings.
        /// </summary>
        private void DnakeHeartBeatParser(string stringToParse)
        {
            string[] heartbeatArray = stringToParse.Split(new string[] { "<event>", "</event>" }, StringSplitOptions.RemoveEmptyEntries);

            if (heartbeatArray.Length > 1)
            {
                heartbeatArray = stringToParse.Split(new string[] { "\n", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                // The exact text of the search request resets DnakeDevices. The socket also
                // receives its own broadcast.
                if (string.Join("", heartbeatArray) == "<?xml version=\"1.0\" ?><event><active>search</active><type>req</type></event>")
                {
                    DnakeDevices = new List<Dictionary<string, string>>();
                }
                XmlReader reader = XmlReader.Create(new StringReader(string.Join("", heartbeatArray)));

                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);

                    XmlNodeList nodes = doc.GetElementsByTagName("event");

                    Dictionary<string, string> response = new Dictionary<string, string>();

                    if (nodes.Count > 0)
                    {
                        foreach (XmlNode node in nodes)
                        {
                            response.Add("ID", (node.SelectSingleNode("id") != null) ? node.SelectSingleNode("id").InnerText : string.Empty);
                            response.Add("IP", (node.SelectSingleNode("ip") != null) ? node.SelectSingleNode("ip").InnerText : string.Empty);
                            response.Add("MAC", (node.SelectSingleNode("mac") != null) ? node.SelectSingleNode("mac").InnerText : string.Empty);

                            if (!string.IsNullOrEmpty(response["MAC"])) // mandatory item
                            {
                                string[] ip = response["IP"].Split('.');

                                // ID goes through the same digit decoding as in the Soltedex
                                // parser. IP needs four dotted parts, each 0 to 255.
                                Device device = new Device
                                {
                                    ID = Convert.ToInt64(response["ID"]),
                                    IP = new IPAddress(new byte[] { Convert.ToByte(ip[0]), Convert.ToByte(ip[1]), Convert.ToByte(ip[2]), Convert.ToByte(ip[3]) }),
                                    MAC = response["MAC"].ToUpper(),
                                    Firmware = string.Empty,
                                    Model = string.Empty,
                                };

                                if (DeviceDiscovery.Find(x => x.MAC == response["MAC"].ToUpper()) == null)
                                {
                                    DeviceDiscovery.Add(device);
                                    DnakeDevices.Add(response);
                                    OnBroadcastReceived(new BroadcastReceivedEventArgs(string.Join("", heartbeatArray)));
                                    OnBroadcastDeviceReceived(new BroadcastDeviceReceivedEventArgs(string.Join("", heartbeatArray), device));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        #region ListenForDevices functions & methods. listens for device heartbeats in the background

        public void StopListening()
        {
            stopListening = true;
            // stopListening is set before the close, so the callback that the close completes
            // returns without calling EndReceive.
            udpSocketHeartbeat.Close();
        }

        public void ListenForDevices(int port = 8420)
        {
            ListenPort = port;
            // The bind is outside the try, so a port already in use throws to the caller.
            udpSocketHeartbeat = new UdpClient(ListenPort);

            try
            {
                stopListening = false;

                udpSocketHeartbeat.BeginReceive(OnRecvHeartbeat, null);
            }
            catch (Exception)
            {

            }
        }

        private void OnRecvHeartbeat(IAsyncResult res)
        {
            // Once stopped, the callback does not re-arm, which ends the heartbeat loop.
            if (stopListening) { return; }

            IPEndPoint ip = new IPEndPoint(IPAddress.Any, ListenPort);
            byte[] bytes = udpSocketHeartbeat.EndReceive(res, ref ip);
            string message = Encoding.UTF8.GetString(bytes);

            Debug.WriteLine(message);

            string[] heartbeatArray = message.Split(new string[] { "<dhcp>", "</dhcp>" }, StringSplitOptions.RemoveEmptyEntries);

            // This is true for any non-empty message, so every datagram goes on to the XML parse.
            if (heartbeatArray.Length > 0)
            {
                // Only the first line is parsed, so the dhcp element must fit on that first line.
                heartbeatArray = message.Split(new string[] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);

                try
                {
                    // A message of line breaks alone has no first line; that throws here and is
                    // swallowed below.
                    XmlReader reader = XmlReader.Create(new StringReader(heartbeatArray[0]));

                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);

                    XmlNodeList nodes = doc.GetElementsByTagName("dhcp");

                    Dictionary<string, string> response = new Dictionary<string, string>();

                    if (nodes.Count > 0)
                    {
                        foreach (XmlNode node in nodes)
                        {
                            response.Add("Event", (node.SelectSingleNode("event") != null) ? node.SelectSingleNode("event").InnerText : string.Empty);
                            response.Add("Operation", (node.SelectSingleNode("op") != null) ? node.SelectSingleNode("op").InnerText : string.Empty);
                            response.Add("MAC", (node.SelectSingleNode("mac") != null) ? node.SelectSingleNode("mac").InnerText : string.Empty);
                        }
                        // Only BroadcastReceived is raised. A heartbeat never creates a Device and
                        // never changes the discovery lists.
                        OnBroadcastReceived(new BroadcastReceivedEventArgs(string.Join("", heartbeatArray)));

                        // The looked-up address is only written to the debug output.
                        IPInfo info = IPInfo.GetIPInfo(response["MAC"]);
                        
                        if (info != null)
                        {
                            Debug.WriteLine(info.IPAddress);
                        }
                    }
                }
                catch { }
            }
            // Re-arms after both success and a swallowed parse error. An exception from
            // EndReceive, however, escapes before this point.
            if (udpSocketHeartbeat.Client != null)
            {
                udpSocketHeartbeat.BeginReceive(OnRecvHeartbeat, null);
            }
        }
        #endregion
    }
}
