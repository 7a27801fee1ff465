// Stand-in for the intercom devices (smart screens and door entry panels), which cannot be had
// here. It plays the devices of a JSON file on this machine and answers their network protocols
// from what it is sent. Not the devices' firmware: only what the program talks to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace DeviceStandIn
{
    public class DeviceStandIn : IDisposable
    {
        /// <summary>Port the program's provisioning search listens on for replies.</summary>
        public const int SoltedexReplyPort = 19899;
        /// <summary>Port the program's legacy search listens on for replies.</summary>
        public const int DnakeReplyPort = 8400;

        private readonly UdpClient _udp;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        /// <summary>
        /// The devices played, each as in the file: its discovery fields, and "legacy": true for a
        /// device that answers only the legacy search.
        /// </summary>
        public List<JsonObject> Devices { get; }

        /// <summary>Where the stand-in listens for requests.</summary>
        public IPEndPoint EndPoint => (IPEndPoint)_udp.Client.LocalEndPoint;

        /// <summary>Reboots each device was asked for over telnet, by MAC.</summary>
        public Dictionary<string, int> Reboots { get; } = new Dictionary<string, int>();

        private readonly List<TcpListener> _listeners = new List<TcpListener>();

        public DeviceStandIn(IEnumerable<JsonObject> devices, int port = 0)
        {
            Devices = devices.ToList();
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            Task.Run(ReceiveLoop);
            foreach (JsonObject device in Devices)
            {
                // Each device's own loopback address serves its telnet shell.
                if (IPAddress.TryParse((string)device["network"]?["ip"], out IPAddress address) && IPAddress.IsLoopback(address))
                {
                    Listen(address, 9900, client => Telnet(device, client));
                    Listen(address, 9898, client => Upgrade(device, client));
                }
            }
        }

        private void Listen(IPAddress address, int port, Func<TcpClient, Task> serve)
        {
            TcpListener listener = new TcpListener(address, port);
            listener.Start();
            _listeners.Add(listener);
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(async () => { using (client) { try { await serve(client); } catch (Exception) { } } });
                }
            });
        }

        /// <summary>
        /// The device's upgrade service (TCP 9898): takes the image's length, MD5 and bytes, checks
        /// them, reports integrity, firmware check, progress, done and rebooting, and then reports
        /// the image's version in discovery. A payload of the single byte 0x15 is a failure.
        /// </summary>
        private async Task Upgrade(JsonObject device, TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            byte[] length = (await ReadFrame(stream, 0x01));
            long expected = long.Parse(Encoding.ASCII.GetString(length));
            await WriteFrame(stream, 0x02, length);
            byte[] md5 = await ReadFrame(stream, 0x03);
            await WriteFrame(stream, 0x04, md5);
            byte[] image = new byte[expected];
            await stream.ReadExactlyAsync(image, 0, image.Length);
            await ReadFrame(stream, 0x06);
            await WriteFrame(stream, 0x07, new byte[] { 0x06 });

            bool intact = System.Security.Cryptography.MD5.HashData(image).SequenceEqual(md5);
            await WriteFrame(stream, 0x08, new byte[] { intact ? (byte)0x06 : (byte)0x15 });
            if (!intact) return;
            string version = ImageVersion(image, out string buildDate);
            await WriteFrame(stream, 0x09, new byte[] { version != null ? (byte)0x06 : (byte)0x15 });
            if (version == null) return;
            foreach (byte percent in new byte[] { 25, 50, 75, 100 }) await WriteFrame(stream, 0x0A, new[] { percent });
            lock (Devices)
            {
                device["firmware"] = version;
                if (buildDate != null) device["build_date"] = buildDate;
            }
            await WriteFrame(stream, 0x0B, new byte[] { 0x06 });
            await WriteFrame(stream, 0x0C, new byte[] { 0x06 });
            // The connection stays open while the device "reboots".
            await Task.Delay(20000, _stop.Token);
        }

        /// <summary>
        /// The version in the image's version.xml ("major.minor.minor2", as devices report it), or
        /// null when the image is not a zip that holds one.
        /// </summary>
        private static string ImageVersion(byte[] image, out string buildDate)
        {
            buildDate = null;
            try
            {
                using (System.IO.Compression.ZipArchive zip = new System.IO.Compression.ZipArchive(new MemoryStream(image)))
                {
                    System.IO.Compression.ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e =>
                        e.FullName == "firmware/soltedex/cfg/system/device/version.xml" || e.FullName == "firmware/dnake/cfg/system/device/version.xml");
                    if (entry == null) return null;
                    XElement version;
                    using (Stream xml = entry.Open()) version = XElement.Load(xml);
                    XElement numbers = version.Element("system") ?? version;
                    if (DateTime.TryParseExact((string)version.Element("build_date"), "dd-MM-yyyy", null, System.Globalization.DateTimeStyles.None, out DateTime date))
                        buildDate = date.ToString("yyyy-MM-dd");
                    return $"{(int)numbers.Element("major")}.{(int)numbers.Element("minor")}.{(int)numbers.Element("minor2")}";
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads one frame: 0x02, length (4 bytes, big endian), type, payload, checksum, 0x04.
        /// </summary>
        private static async Task<byte[]> ReadFrame(NetworkStream stream, byte type)
        {
            byte[] head = new byte[6];
            await stream.ReadExactlyAsync(head, 0, 6);
            int length = (head[1] << 24) | (head[2] << 16) | (head[3] << 8) | head[4];
            byte[] rest = new byte[length + 2];
            await stream.ReadExactlyAsync(rest, 0, rest.Length);
            if (head[0] != 0x02 || head[5] != type || rest[length + 1] != 0x04) throw new InvalidDataException($"frame 0x{type:X2} expected");
            return rest.Take(length).ToArray();
        }

        /// <summary>
        /// Writes one frame; frames written one after another may reach the program in one read.
        /// </summary>
        private async Task WriteFrame(NetworkStream stream, byte type, byte[] payload)
        {
            List<byte> frame = new List<byte> { (byte)(payload.Length >> 24), (byte)(payload.Length >> 16), (byte)(payload.Length >> 8), (byte)payload.Length, type };
            frame.AddRange(payload);
            frame.Add((byte)frame.Sum(b => b));
            frame.Insert(0, 0x02);
            frame.Add(0x04);
            await stream.WriteAsync(frame.ToArray(), 0, frame.Count);
        }

        /// <summary>
        /// The device's telnet shell: "reboot" counts a reboot of the device.
        /// </summary>
        private async Task Telnet(JsonObject device, TcpClient client)
        {
            StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                if (line.Trim() != "reboot") continue;
                string mac = (string)device["network"]["mac"];
                lock (Reboots) Reboots[mac] = Reboots.TryGetValue(mac, out int count) ? count + 1 : 1;
            }
        }

        public static List<JsonObject> LoadDevices(string path)
        {
            return JsonNode.Parse(File.ReadAllText(path)).AsArray().Select(x => x.AsObject()).ToList();
        }

        private async Task ReceiveLoop()
        {
            while (!_stop.IsCancellationRequested)
            {
                UdpReceiveResult request;
                try { request = await _udp.ReceiveAsync(_stop.Token); }
                catch (Exception) { if (_stop.IsCancellationRequested) return; continue; }
                string text = Encoding.UTF8.GetString(request.Buffer);
                bool search = text.Contains("<active>search</active>") || text.Contains("<command>discover</command>");
                foreach (byte[] reply in Answer(text))
                {
                    // Searches are answered at the search port; any other request to its sender.
                    int port = !search ? request.RemoteEndPoint.Port : text.Contains("<active>search</active>") ? DnakeReplyPort : SoltedexReplyPort;
                    await _udp.SendAsync(reply, reply.Length, new IPEndPoint(request.RemoteEndPoint.Address, port));
                }
            }
        }

        /// <summary>
        /// The datagrams that answer a request: one per device for a search, none for anything
        /// it does not understand.
        /// </summary>
        public IEnumerable<byte[]> Answer(string request)
        {
            lock (Devices)
            {
                string flat = request.Replace("\n", "").Replace("\t", "");
                if (flat.Contains("<event><active>search</active><type>req</type></event>"))
                {
                    return Devices.Where(IsLegacy).Select(d => Utf8(new XElement("event",
                        new XElement("id", (string)d["id"]), new XElement("ip", (string)d["network"]?["ip"]), new XElement("mac", (string)d["network"]?["mac"]))))
                        .ToList();
                }
                XElement message = TryParse(request);
                if (message?.Name == "provisioning" && (string)message.Element("command") == "discover")
                {
                    return Devices.Where(d => !IsLegacy(d)).Select(d => Utf8(ToXml("device", d))).ToList();
                }
                if (message?.Name == "provisioning")
                {
                    Apply(message);
                    return new List<byte[]>();
                }
                if (message?.Name == "event" && (string)message.Element("type") == "req")
                {
                    return Call(message);
                }
                return new List<byte[]>();
            }
        }

        /// <summary>The last configuration each device was sent, by MAC (upper case).</summary>
        public Dictionary<string, XElement> Configurations { get; } = new Dictionary<string, XElement>();

        /// <summary>
        /// Applies a provisioning message to the device with its MAC; a MAC not played here is
        /// ignored. Provision sets the provisioning id, the provision state and the intercom and
        /// network values the device reports; clear empties the id; configuration is kept.
        /// </summary>
        private void Apply(XElement message)
        {
            string mac = (string)message.Element("mac") ?? string.Empty;
            JsonObject device = Devices.FirstOrDefault(d => string.Equals((string)d["network"]?["mac"], mac, StringComparison.OrdinalIgnoreCase));
            if (device == null) return;
            switch ((string)message.Element("command"))
            {
                case "provision":
                    device["provisioning_id"] = (string)message.Element("provisioning_id") ?? string.Empty;
                    device["provisioned"] = 1;
                    foreach (string section in new[] { "intercom", "network" })
                    {
                        foreach (XElement field in message.Element(section)?.Elements() ?? Enumerable.Empty<XElement>())
                        {
                            // Only the fields the device reports; its MAC stays its own.
                            if (device[section] is JsonObject values && values.ContainsKey(field.Name.LocalName) && field.Name != "mac")
                                values[field.Name.LocalName] = field.Value;
                        }
                    }
                    break;
                case "clear_provisioning_id":
                    device["provisioning_id"] = string.Empty;
                    device["provisioned"] = 0;
                    break;
                case "configuration":
                    Configurations[mac.ToUpper()] = message;
                    break;
            }
        }

        /// <summary>
        /// A device request (call_start): ok when it names a device played here and its address
        /// is "number[:port]:device id", error otherwise.
        /// </summary>
        private List<byte[]> Call(XElement request)
        {
            string method = (string)request.Element("active");
            string id = (string)request.Element("id");
            string address = (string)request.Element("data")?.Element("addr") ?? string.Empty;
            bool known = Devices.Any(d => (string)d["id"] == id);
            bool wellFormed = method == "call_start" && System.Text.RegularExpressions.Regex.IsMatch(address, $"^[0-9]+(:[0-9]{{1,4}})?:{id}$");
            return new List<byte[]> { Utf8(new XElement("event", new XElement("active", method), new XElement("type", "ack"),
                new XElement("result", known && wellFormed ? "ok" : "error"))) };
        }

        private static bool IsLegacy(JsonObject device) => device["legacy"]?.GetValue<bool>() == true;

        private static XElement TryParse(string text)
        {
            try { return XElement.Parse(text); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// The JSON object as XML: each key an element, nested objects nested.
        /// </summary>
        public static XElement ToXml(string name, JsonNode node)
        {
            if (node is JsonObject obj) return new XElement(name, obj.Where(p => p.Key != "legacy").Select(p => ToXml(p.Key, p.Value)));
            return new XElement(name, node?.ToString() ?? string.Empty);
        }

        /// <summary>
        /// A reply as the devices write it: an XML declaration, then the element on a line.
        /// </summary>
        private static byte[] Utf8(XElement element) => Encoding.UTF8.GetBytes("<?xml version=\"1.0\" ?>\n" + element.ToString(SaveOptions.DisableFormatting) + "\n");

        public void Dispose()
        {
            _stop.Cancel();
            _udp.Dispose();
            foreach (TcpListener listener in _listeners) listener.Stop();
        }
    }
}
