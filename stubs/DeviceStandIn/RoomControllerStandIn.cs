// Stand-in for a room controller (the room monitor that ObviFen's RoomControl commands over TCP),
// which cannot be had here. It listens on 127.0.0.1 and answers each command line with the reply
// form RoomControl reads, built from the command it received: its section, type, log id and address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace DeviceStandIn
{
    public class RoomControllerStandIn : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        /// <summary>Every command received, as sent.</summary>
        public List<string> Received { get; } = new List<string>();

        public IPEndPoint EndPoint => (IPEndPoint)_listener.LocalEndpoint;

        public RoomControllerStandIn()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                using (client)
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                {
                    string command = await reader.ReadLineAsync();
                    lock (Received) Received.Add(command);
                    byte[] reply = Encoding.ASCII.GetBytes(Reply(command));
                    await client.GetStream().WriteAsync(reply, 0, reply.Length);
                }
            }
        }

        /// <summary>
        /// The reply to one command: the same section and monitor fields, with the state "done".
        /// </summary>
        public static string Reply(string command)
        {
            XElement section = XElement.Parse(command).Elements().First();
            XElement monitor = section.Element("monitor");
            XElement reply = new XElement("concierge", new XElement(section.Name,
                new XElement("monitor",
                    new XElement("type", (string)monitor.Element("type")),
                    new XElement("logId", (string)monitor.Element("logId")),
                    new XElement("ipAddress", (string)monitor.Element("ipAddress")),
                    new XElement("state", "done"))));
            return "<?xml version=\"1.0\" ?>" + reply.ToString(SaveOptions.DisableFormatting) + "\n";
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
