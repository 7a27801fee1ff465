/*
 * Sends XML control commands to room devices over TCP and announces the concierge by UDP
 * broadcast. SendRoomCommand checks that the values dictionary holds the keys its ControlType
 * needs, adds the target address as IpAddress, and hands BuildXmlMessage's output to
 * SendTcpMessage. BuildXmlMessage renders a concierge element as one line ending in a newline.
 * SendTcpMessage connects, writes that line, reads a short reply, parses its first line as XML and
 * returns a dictionary whose RESPONSE and MESSAGE keys give the outcome, raising RoomResponse with
 * it on most paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

namespace ObviFen
{
    public class RoomControl
    {
        // Define the Room Control Event and associated events so that any app that raises the RoomResponse event can send back a new Dictionary of REsponse Data.
        public event EventHandler<GEventArgs<Dictionary<string,string>>> RoomResponse;

        protected virtual void OnRoomResponse(Dictionary<string, string> e)
        {
            // Copying the delegate before the null check keeps an unsubscribe on another thread,
            // between check and call, from leaving it null.
            EventHandler<GEventArgs<Dictionary<string, string>>> handler = RoomResponse;

            if (handler != null) handler(this, new GEventArgs<Dictionary<string, string>>(e));
        }

        /// <summary>
        /// Each value picks the message shape in BuildXmlMessage and the type text sent: reboot,
        /// reset, greeting, hvac for both temperature values, autop, dnd_override and elevator.
        /// </summary>
        public enum ControlType
        {
            MonitorReboot, MonitorReset, MonitorGreeting, TemperatureReset, AutoProvisioning,
            OverrideDnD, TemperatureChange, QueryElevator
        }


        /// <summary>
        /// Validation runs before any network or button change, so a missing or empty required key
        /// throws a plain Exception to the caller, with no event raised and the button left
        /// enabled. A null values dictionary fails at the first ContainsKey.
        /// </summary>
        public async Task<Dictionary<string, string>> SendRoomCommand(IPEndPoint remoteEndPoint, ControlType controlType,
            Dictionary<string, string> values, Button buttonToDisable = null)
        {
            // LogId is checked only for presence, so an empty LogId is sent as is;
            // AutoProvisioning never reads it.
            if (!values.ContainsKey("LogId") && controlType != ControlType.AutoProvisioning)
            {
                throw new Exception("LogId Key not found");
            }

            if (controlType == ControlType.MonitorGreeting)
            {
                if (!values.ContainsKey("Name"))
                {
                    throw new Exception("Name Key not found");
                }

                if (string.IsNullOrEmpty(values["Name"]))
                {
                    throw new Exception("Name does not contain a value");
                }
            }

            if (controlType == ControlType.TemperatureReset || controlType == ControlType.TemperatureChange)
            {
                if (!values.ContainsKey("TemperatureValue"))
                {
                    throw new Exception("TemperatureValue Key not found");
                }

                if (string.IsNullOrEmpty(values["TemperatureValue"]))
                {
                    throw new Exception("TemperatureValue does not contain a value");
                }
            }

            // Auto Provisioning

            if (controlType == ControlType.AutoProvisioning)
            {
                if (!values.ContainsKey("LocalIpAddress"))
                {
                    throw new Exception("Local IpAddress Key not found");
                }

                if (string.IsNullOrEmpty(values["LocalIpAddress"]))
                {
                    throw new Exception("Local IpAddress does not contain a value");
                }

                if (!values.ContainsKey("QuickCallUrl"))
                {
                    throw new Exception("Quick Call Url Key not found");
                }

                if (string.IsNullOrEmpty(values["QuickCallUrl"]))
                {
                    throw new Exception("Quick Call Url does not contain a value");
                }
            }

            // Override DnD
            if (controlType == ControlType.OverrideDnD)
            {
                if (!values.ContainsKey("LocalIpAddress"))
                {
                    throw new Exception("Local IpAddress Key not found");
                }

                if (string.IsNullOrEmpty(values["LocalIpAddress"]))
                {
                    throw new Exception("Local IpAddress does not contain a value");
                }
            }

            if (controlType == ControlType.QueryElevator)
            {
                if (!values.ContainsKey("LocalIpAddress"))
                {
                    throw new Exception("Local IpAddress Key not found");
                }

                if (string.IsNullOrEmpty(values["LocalIpAddress"]))
                {
                    throw new Exception("Local IpAddress does not contain a value");
                }
            }

            // Mutates the caller's dictionary. Add throws on an existing key, so reusing a
            // dictionary that already holds IpAddress fails here with an ArgumentException before
            // anything is sent.
            values.Add("IpAddress", remoteEndPoint.Address.ToString());
            return await SendTcpMessage(remoteEndPoint.Address.ToString(), remoteEndPoint.Port, BuildXmlMessage(controlType, values), values, buttonToDisable);
        }

        /// <summary>
        /// async void, so callers cannot await it or see failures; every exception is swallowed by
        /// the catch below. Sends the announcement "attempts" times to the broadcast address on port
        /// 9850, waiting waitBetweenSending ms after each send, including the last. With attempts =
        /// 0 nothing is sent.
        /// </summary>
        public async void TheConciergeHasArrived(IPAddress ipAddress, uint attempts = 1, uint waitBetweenSending = 1000)
        {
            try
            {
                int tries = 0;
                using (UdpClient broadcast = new UdpClient())
                {
                    while (tries < attempts)
                    {
                        // The same endpoint and XML are rebuilt on every pass; a null ipAddress
                        // throws at ToString and is swallowed below.
                        IPEndPoint ip = new IPEndPoint(IPAddress.Broadcast, 9850);
                        XElement xml = new XElement("concierge",
                                new XElement("type", "request"),
                                new XElement("ipAddress", ipAddress.ToString()));
                        // The XML keeps XElement's indented multi-line form here, unlike the
                        // flattened BuildXmlMessage output.
                        byte[] toSend = Encoding.UTF8.GetBytes(xml.ToString());
                        Debug.WriteLine($"UDP Send on Port:[9850] TheConciergeHasArrived ---> {xml}");
                        await broadcast.SendAsync(toSend, toSend.Length, ip);
                        // The unchecked cast makes values above int.MaxValue negative:
                        // uint.MaxValue becomes -1, an endless wait, and other such values make
                        // Task.Delay throw, which the catch swallows.
                        await Task.Delay((int)waitBetweenSending);
                        tries++;
                    }
                }
            }
            catch (Exception)
            {
                // Optionally we can add some code to log the error somewhere or just ignore it.
            }
        }

        /// <summary>
        /// Builds a concierge element for controlType and flattens XElement's indented text into
        /// one line; MonitorReset gives
        /// &lt;concierge&gt;&lt;control&gt;&lt;monitor&gt;&lt;type&gt;reset&lt;/type&gt;&lt;logId&gt;…&lt;/logId&gt;&lt;ipAddress&gt;…&lt;/ipAddress&gt;&lt;state&gt;&lt;/state&gt;&lt;content&gt;&lt;/content&gt;&lt;/monitor&gt;&lt;/control&gt;&lt;/concierge&gt;
        /// plus a newline. Keys are read without checks, relying on SendRoomCommand's validation
        /// and its added IpAddress.
        /// </summary>
        private string BuildXmlMessage(ControlType controlType, Dictionary<string, string> values)
        {
            XElement element = null;
            switch (controlType)
            {
                case ControlType.MonitorGreeting:
                    // Content is Welcome, a space and the name, so Name Guest gives Welcome Guest.
                    element = new XElement("concierge",
                            new XElement("control",
                                new XElement("monitor",
                                    new XElement("type", "greeting"),
                                    new XElement("logId", values["LogId"]),
                                    new XElement("ipAddress", values["IpAddress"]),
                                    new XElement("state", ""),
                                    new XElement("content", "Welcome " + values["Name"])
                                    )
                                )
                            );
                    break;
                case ControlType.MonitorReset:
                    element = new XElement("concierge",
                                    new XElement("control",
                                        new XElement("monitor",
                                            new XElement("type", "reset"),
                                            new XElement("logId", values["LogId"]),
                                            new XElement("ipAddress", values["IpAddress"]),
                                            new XElement("state", ""),
                                            new XElement("content", "")
                                            )
                                        )
                                    );
                    break;
                case ControlType.MonitorReboot:
                    element = new XElement("concierge",
                                    new XElement("control",
                                        new XElement("monitor",
                                            new XElement("type", "reboot"),
                                            new XElement("logId", values["LogId"]),
                                            new XElement("ipAddress", values["IpAddress"]),
                                            new XElement("state", ""),
                                            new XElement("content", "")
                                            )
                                        )
                                    );
                    break;
                case ControlType.TemperatureReset:
                    // Puts the raw TemperatureValue in content, while TemperatureChange wraps it
                    // in a temperature element with duration always 3600.
                    element = new XElement("concierge",
                                    new XElement("control",
                                        new XElement("monitor",
                                            new XElement("type", "hvac"),
                                            new XElement("logId", values["LogId"]),
                                            new XElement("ipAddress", values["IpAddress"]),
                                            new XElement("state", ""),
                                            new XElement("content", values["TemperatureValue"])
                                            )
                                        )
                                    );
                    break;
                case ControlType.TemperatureChange:
                    element = new XElement("concierge",
                                    new XElement("control",
                                        new XElement("monitor",
                                            new XElement("type", "hvac"),
                                            new XElement("logId", values["LogId"]),
                                            new XElement("ipAddress", values["IpAddress"]),
                                            new XElement("state", ""),
                                            new XElement("content",
                                                new XElement("temperature", values["TemperatureValue"]),
                                                new XElement("duration", 3600)
                                                )
                                            )
                                        )
                                    );
                    break;
                case ControlType.AutoProvisioning:
                    // Uses setup instead of control, sends an empty logId, and mixes
                    // LocalIpAddress as bare text with the concierge_ip and quick_call_url
                    // elements.
                    element = new XElement("concierge",
                                    new XElement("setup",
                                        new XElement("monitor",
                                            new XElement("type", "autop"),
                                            new XElement("logId", ""),
                                            new XElement("ipAddress", values["IpAddress"]),
                                            new XElement("state", ""),
                                            new XElement("content",
                                                new XText(values["LocalIpAddress"]),
                                                new XElement("concierge_ip", values["LocalIpAddress"]),
                                                new XElement("quick_call_url", values["QuickCallUrl"])
                                                )
                                            )
                                        )
                                    );
                    break;
                    case ControlType.OverrideDnD:
                        element = new XElement("concierge",
                                        new XElement("control",
                                            new XElement("monitor",
                                                new XElement("type", "dnd_override"),
                                                new XElement("logId", values["LogId"]),
                                                new XElement("ipAddress", values["IpAddress"]),
                                                new XElement("state", ""),
                                                new XElement("content", values["LocalIpAddress"])
                                                )
                                            )
                                        );
                        break;
                case ControlType.QueryElevator:
                    // Same shape as OverrideDnD, differing only in type elevator.
                    element = new XElement("concierge",
                                new XElement("control",
                                    new XElement("monitor",
                                        new XElement("type", "elevator"),
                                        new XElement("logId", values["LogId"]),
                                        new XElement("ipAddress", values["IpAddress"]),
                                        new XElement("state", ""),
                                        new XElement("content", values["LocalIpAddress"])
                                        )
                                    )
                                );
                    break;
            }

            // Splitting on both CR and LF with empty entries removed handles either line ending;
            // element is null only if no case matched.
            String[] lines = element?.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // When lines is null, i < null is false and the loop is skipped. Only leading spaces
            // go, so four spaces then <type>reset</type> becomes <type>reset</type>. Line breaks
            // inside a value, such as in a Name, are removed too.
            for (int i = 0; i < lines?.Length; i++)
            {
                lines[i] = lines[i].TrimStart(' ');
            }

            // If no case matched, lines is null, and string.Join treats it as an empty params array,
            // so the message is just "\n".
            string message = string.Join("", lines);

            // This trailing newline is the only line break in the message.
            message += "\n";

            return message;
        }

        /// <summary>
        /// Waits 1 second to connect and 3 seconds for the first reply byte, then reads once for up
        /// to 256 more bytes. Failures become RESPONSE ERROR with the exception message in MESSAGE
        /// instead of propagating; IpAddress comes from the reply when parsed, otherwise from
        /// values.
        /// </summary>
        private async Task<Dictionary<string, string>> SendTcpMessage(string ip, int port, string msg, Dictionary<string, string> values, Button button)
        {
            if (button != null) button.IsEnabled = false;

            // Both keys exist from the start so every branch can assign them by indexer; Type,
            // LogId, IpAddress and State are added only as found.
            Dictionary<string, string> response = new Dictionary<string, string> { { "RESPONSE", "" }, { "MESSAGE", "" } };

            try
            {
                // Closed, with its stream, when the exchange ends on any path.
                using TcpClient client = new TcpClient();
                bool success = false;

                // The wait runs on a thread-pool task so the caller's thread is not blocked. On
                // timeout the SocketException escapes Task.Run, is rethrown by the await and
                // handled by the outer catch; the pending connect is abandoned and the using
                // declaration closes the client.
                await Task.Run(() =>
                {
                    var result = client.BeginConnect(ip, port, null, null);
                    success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1));
                    if (!success)
                    {
                        throw new SocketException(10060);
                    }
                });


                NetworkStream nwStream = client.GetStream();

                Debug.WriteLine($"TCP Send to IP:[{ip}] on Port:[{port}] ---> {msg}");

                // Sent as UTF-8, so a greeting name keeps its accented letters.
                var data = Encoding.UTF8.GetBytes(msg);

                Debug.WriteLine("Sending : " + msg);

                await nwStream.WriteAsync(data, 0, data.Length);

                // Reused as the buffer for the read after the first byte, capping it at 256 bytes.
                data = new Byte[256];

                // String to store the response ASCII representation.
                string responseData = String.Empty;

                // The first byte is read on its own so a silent device can be timed out after 3000
                // ms; that timeout reaches the outer catch as ERROR.
                await Task.Run(() =>
                {
                    byte[] firstByte = new Byte[1];
                    var result = nwStream.BeginRead(firstByte, 0, firstByte.Length, null, null);
                    success = result.AsyncWaitHandle.WaitOne(3000);
                    if (!success)
                    {
                        throw new SocketException(10053);
                    }

                    // Decoded even if the read ended without data: a peer that closes without
                    // sending leaves the byte zero, so responseData becomes a single NUL and later
                    // falls to BAD FORMAT.
                    responseData = Encoding.ASCII.GetString(firstByte, 0, firstByte.Length);
                });

                // Read the first batch of the TcpServer response bytes.
                int bytes = await nwStream.ReadAsync(data, 0, data.Length);
                // ASCII turns every byte above 127 into a question mark, unlike the UTF-8 request.
                // A reply longer than 257 bytes, or whose rest arrives after this read, is cut
                // short.
                responseData += Encoding.ASCII.GetString(data, 0, bytes);
                Debug.WriteLine($"TCP Received on Port:[{port}] ---> {responseData}");

                // Only tells an empty reply apart: a reply of nothing but newlines, such as two LF
                // bytes, gives no entries and ends as NO RESPONSE.
                string[] responseDataArr = responseData.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

                if (responseDataArr.Length > 0) //Just a check to see if we got any
                {
                    // Splitting on the tags gives at least two pieces when a concierge element has
                    // text before or after it. For "X<concierge>…</concierge>\n" the pieces are
                    // "X", the body and "\n"; a reply beginning exactly with "<concierge>" and
                    // ending with a newline gives the body and "\n".
                    string[] msgArr = responseData.Split(new[] { "<concierge>", "</concierge>" }, StringSplitOptions.RemoveEmptyEntries);

                    // A reply that is exactly one concierge element with nothing after it, or text
                    // with no concierge tags, gives one piece and is reported as BAD FORMAT.
                    if (msgArr.Length >= 2) // Should hold <concierge>, containing msg and </concierge>
                    {
                        // Only the first line is parsed, so the whole XML must sit on one line;
                        // later lines are ignored, and text before the element on that line makes
                        // Load fail into the catch below.
                        msgArr = responseData.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

                        XmlReader xReader = XmlReader.Create(new StringReader(msgArr[0]));

                        try
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.Load(xReader);
                            // Tags are found anywhere in the document, not only as direct children
                            // of concierge.
                            XmlNodeList nodeListControl = xmlDoc.GetElementsByTagName("control");

                            // Replies without a control or setup (provisioning) element raise no
                            // event and return RESPONSE "" with no IpAddress key.
                            if (nodeListControl.Count > 0 || xmlDoc.GetElementsByTagName("setup").Count > 0)
                            {
                                XmlNodeList nodeListMonitor = xmlDoc.GetElementsByTagName("monitor");

                                // With control or setup but no monitor, nothing is added, no event
                                // is raised and RESPONSE stays empty.
                                if (nodeListMonitor.Count > 0)
                                {
                                    // There should only ever be one node at this point so use the first node only...
                                    foreach (XmlNode node in nodeListMonitor)
                                    {

                                        // A missing type element makes SelectSingleNode return
                                        // null and InnerText throw, which the catch turns into
                                        // ERROR. A second monitor would add Type again, so after
                                        // the first node's event the duplicate-key exception
                                        // raises RoomResponse again with ERROR.
                                        response.Add("Type", node.SelectSingleNode("type").InnerText);

                                        // Every recognised type copies logId, ipAddress and state
                                        // from the reply, sets OK and raises RoomResponse; the
                                        // reply's type is not compared with the command that was
                                        // sent.
                                        switch (response["Type"])
                                        {
                                            case "greeting":
                                                response.Add("LogId", node.SelectSingleNode("logId").InnerText);
                                                response.Add("IpAddress", node.SelectSingleNode("ipAddress").InnerText);
                                                response.Add("State", node.SelectSingleNode("state").InnerText);
                                                response["RESPONSE"] = "OK";

                                                // Raise Event here and return the populated response Dictionary to be used in a similar fashion as above.
                                                OnRoomResponse(response);
                                                break;
                                            case "autop":
                                            // Replies of type autop and reboot share this branch.
                                            case "reboot":
                                                response.Add("LogId", node.SelectSingleNode("logId").InnerText);
                                                response.Add("IpAddress", node.SelectSingleNode("ipAddress").InnerText);
                                                response.Add("State", node.SelectSingleNode("state").InnerText);
                                                response["RESPONSE"] = "OK";

                                                // Raise Event here and return the populated response Dictionary to be used in a similar fashion as above.
                                                OnRoomResponse(response);
                                                break;
                                            case "reset":
                                                response.Add("LogId", node.SelectSingleNode("logId").InnerText);
                                                response.Add("IpAddress", node.SelectSingleNode("ipAddress").InnerText);
                                                response.Add("State", node.SelectSingleNode("state").InnerText);
                                                response["RESPONSE"] = "OK";

                                                // Raise Event here and return the populated response Dictionary to be used in a similar fashion as above.
                                                OnRoomResponse(response);
                                                break;
                                            case "dnd_override":
                                                response.Add("LogId", node.SelectSingleNode("logId").InnerText);
                                                response.Add("IpAddress", node.SelectSingleNode("ipAddress").InnerText);
                                                response.Add("State", node.SelectSingleNode("state").InnerText);
                                                response["RESPONSE"] = "OK";

                                                // Raise Event here and return the populated response Dictionary to be used in a similar fashion as above.
                                                OnRoomResponse(response);

                                                break;
                                            // hvac is the type both temperature commands send.
                                            case "hvac":
                                                response.Add("LogId", node.SelectSingleNode("logId").InnerText);
                                                response.Add("IpAddress", node.SelectSingleNode("ipAddress").InnerText);
                                                response.Add("State", node.SelectSingleNode("state").InnerText);
                                                response["RESPONSE"] = "OK";

                                                // Raise Event here and return the populated response Dictionary to be used in a similar fashion as above.
                                                OnRoomResponse(response);
                                                break;

                                            case "elevator":
                                                response.Add("LogId", node.SelectSingleNode("logId").InnerText);
                                                response.Add("IpAddress", node.SelectSingleNode("ipAddress").InnerText);
                                                response.Add("State", node.SelectSingleNode("state").InnerText);
                                                response["RESPONSE"] = "OK";

                                                // Raise Event here and return the populated response Dictionary to be used in a similar fashion as above.
                                                OnRoomResponse(response);
                                                break;
                                            default:
                                                // Unlike the other error branches, no IpAddress key
                                                // is added here.
                                                response["RESPONSE"] = "ERROR";
                                                response["MESSAGE"] = "BAD FORMAT";

                                                // Raise Event here and return the populated response Dictionary to be used in a similar fashion as above.
                                                OnRoomResponse(response);
                                                break;
                                        }

                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // values always holds IpAddress, added by SendRoomCommand. A reply
                            // missing state has LogId and IpAddress added before State throws, so
                            // the reply's address is kept. An exception from a RoomResponse
                            // handler in the switch also lands here, raising the event again with
                            // ERROR.
                            if (!response.ContainsKey("IpAddress"))
                            {
                                response.Add("IpAddress", values["IpAddress"]);
                            }
                            response["RESPONSE"] = "ERROR";
                            response["MESSAGE"] = ex.Message;

                            // Raise Event here and return the default response
                            Debug.WriteLine(ex.Message);

                            OnRoomResponse(response);
                        }
                        xReader.Close();
                    }
                    else
                    {
                        // Same address fallback as the catch above, with a fixed BAD FORMAT
                        // message.
                        if (!response.ContainsKey("IpAddress"))
                        {
                            response.Add("IpAddress", values["IpAddress"]);
                        }
                        response["RESPONSE"] = "ERROR";
                        response["MESSAGE"] = "BAD FORMAT";

                        // Raise Event here and return the default response
                        OnRoomResponse(response);
                    }
                }
                else
                {
                    // A device that sends nothing fails earlier at the first-byte wait as ERROR,
                    // not this TIMEOUT.
                    if (!response.ContainsKey("IpAddress"))
                    {
                        response.Add("IpAddress", values["IpAddress"]);
                    }

                    response["RESPONSE"] = "NO RESPONSE";
                    response["MESSAGE"] = "TIMEOUT";

                    // Raise Event here and return the default response
                    OnRoomResponse(response);
                }

            }
            catch (Exception ex)
            {
                // Handles connect and first-byte timeouts, stream errors and exceptions from
                // handlers raised outside the XML catch; keys set earlier stay, only IpAddress is
                // added if absent.
                if (!response.ContainsKey("IpAddress"))
                {
                    response.Add("IpAddress", values["IpAddress"]);
                }
                response["RESPONSE"] = "ERROR";
                response["MESSAGE"] = ex.Message;

                // Raise Event here and return the default response
                Debug.WriteLine(ex.Message);

                OnRoomResponse(response);
            }

            // Runs after the try or its catch, so the button is re-enabled whatever the exchange's
            // outcome.
            if (button != null)
            {
                button.IsEnabled = true;
            }
            return response;
        }
    }
}
