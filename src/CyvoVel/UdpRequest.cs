using ObviFen;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace CyvoVel
{
    /// <summary>
    /// One request to a device over UDP (port 8400, or <see cref="DnakeHeartbeat.DiscoveryTarget"/>
    /// when set), in the form of the legacy search request. Execute raises exactly one event.
    /// </summary>
    public class UdpRequest
    {
        public string Host { get; set; }

        public long DnakeId { get; set; }

        public string Name { get; set; }

        public string RequestType { get; set; }

        public string Method { get; set; }

        public string MethodType { get; set; }

        /// <summary>
        /// Pairs of name and value, one after the other.
        /// </summary>
        public List<string> Data { get; } = new List<string>();

        /// <summary>How long to wait for the reply.</summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(3);

        public event Action<Exception> RaiseException;
        public event Action<UdpRequest> RaiseTimeOut;
        public event Action<string> RaiseInvalidRequest;
        public event Action<string> RaiseInvalidResponse;
        public event Action<string> RaiseSuccessful;

        /// <summary>
        /// The request as sent: method, type "req", name, request type, method type, device id, data.
        /// </summary>
        private string BuildMessage()
        {
            XElement data = new XElement("data");
            for (int i = 0; i + 1 < Data.Count; i += 2) data.Add(new XElement(Data[i], Data[i + 1]));
            XElement message = new XElement("event",
                new XElement("active", Method),
                new XElement("type", "req"),
                new XElement("name", Name),
                new XElement("request", RequestType),
                new XElement("method_type", MethodType),
                new XElement("id", DnakeId),
                data);
            return "<?xml version=\"1.0\" ?>\n" + message + "\n";
        }

        /// <summary>
        /// Sends the request and raises Successful for an "ok" result, InvalidRequest for an
        /// "error" result, InvalidResponse for any other reply, TimeOut for none and Exception
        /// when it cannot be sent.
        /// </summary>
        public async Task Execute()
        {
            string reply;
            try
            {
                using (UdpClient client = new UdpClient(0))
                {
                    byte[] request = Encoding.UTF8.GetBytes(BuildMessage());
                    await client.SendAsync(request, request.Length, DnakeHeartbeat.DiscoveryTarget ?? new IPEndPoint(IPAddress.Parse(Host), DnakeHeartbeat.DnakeDiscoveryPort));
                    Task<UdpReceiveResult> receive = client.ReceiveAsync();
                    if (await Task.WhenAny(receive, Task.Delay(Timeout)) != receive)
                    {
                        RaiseTimeOut?.Invoke(this);
                        return;
                    }
                    reply = Encoding.UTF8.GetString(receive.Result.Buffer);
                }
            }
            catch (Exception ex)
            {
                RaiseException?.Invoke(ex);
                return;
            }

            XElement answer;
            try { answer = XElement.Parse(reply.Trim().Replace("<?xml version=\"1.0\" ?>", string.Empty)); }
            catch (Exception) { answer = null; }
            string result = (string)answer?.Element("result");
            if (answer == null || (string)answer.Element("active") != Method || (result != "ok" && result != "error"))
                RaiseInvalidResponse?.Invoke(reply);
            else if (result == "error")
                RaiseInvalidRequest?.Invoke(reply);
            else
                RaiseSuccessful?.Invoke(reply);
        }
    }
}
