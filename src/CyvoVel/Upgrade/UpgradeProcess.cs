/*
 * Pushes a firmware file to a remote device over TCP port 9898 and follows the device through
 * verification, upgrade and reboot, reporting progress through two events. Callers run Init, then
 * Begin, which hands off to Connect for the exchange: length, hash, raw file chunks and a
 * completion frame, then the device's integrity, firmware, progress, upgrade-state and rebooting
 * frames. SendPacket, ReadWaitAsync and ProcessReceivedData share one frame layout: 0x02, a
 * four-byte big-endian payload length, a type byte, the payload, a checksum byte and 0x04. The
 * client, its stream and the leftover receive buffer are shared by these calls, and a failed step
 * throws into one catch that marks the current stage failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace CyvoVel.Upgrade
{
    /// <summary>
    /// Holds the state of one upgrade run; the client, stream and receive buffer are single fields,
    /// so one instance talks to one device at a time.
    /// </summary>
    public class UpgradeProcess
    {
        /// <summary>
        /// One frame's decoded fields: Length is the payload byte count, _Length the four length
        /// bytes in big-endian order, _ProtocolType the raw type byte and Checksum the frame's
        /// checksum byte. ProcessReceivedData fills all of them; SendPacket fills all but
        /// PayloadAsString.
        /// </summary>
        public class ParsedPacket
        {
            public Int64 Length { get; set; }
            internal byte[] _Length { get; set; }
            public ProtocolType ProtocolType { get; set; }
            internal byte _ProtocolType { get; set; }
            public byte[] Payload { get; set; }
            public string PayloadAsString { get; set; }
            public byte Checksum { get; set; }

        }

        /// <summary>
        /// Percentage stays null for plain messages and is set during the transfer, the device
        /// upgrade and the reboot phases.
        /// </summary>
        public class UpgradeFeedbackEventArgs : EventArgs
        {
            public string Message { get; set; }
            public int? Percentage { get; set; }
        }

        public class SetupStageFeedbackEventArgs : EventArgs
        {
            public SetupStages Stage { get; set; }
        }

        /// <summary>
        /// RawBytes holds the whole file, used for the hash frame, and DataPackets the chunks
        /// written raw during the transfer; the constructor starts both lists empty so they can be
        /// appended to at once.
        /// </summary>
        public class FileToSendInfo
        {
            public List<List<byte>> DataPackets { get; set; }

            public List<byte> RawBytes { get; set; }

            public FileInfo File { get; set; }

            public FileToSendInfo()
            {
                DataPackets = new List<List<byte>>();
                RawBytes = new List<byte>();
            }
        }

        /// <summary>
        /// Values go into the frame's type byte. Connect sends SendMessageLength, SendHash and
        /// SendDataCompletion as frames and waits for the Received values in the order listed;
        /// ProcessReceivedData rejects any type byte outside 0x01 to 0x0C.
        /// </summary>
        public enum ProtocolType
        {
            SendMessageLength = 0x01,
            ReceivedMessageLength = 0x02,
            SendHash = 0x03,
            ReceivedHash = 0x04,
            SendData = 0x05,
            SendDataCompletion = 0x06,
            ReceivedDataComplete = 0x07,
            ReceivedFileIntegrity = 0x08,
            ReceivedCorrectFirmware = 0x09,
            ReceivedUpgradeProgress = 0x0A,
            ReceivedUpgradeState = 0x0B,
            ReceivedTargetRebooting = 0x0C
        }

        /// <summary>
        /// Stages in the order Connect passes through them. On an exception the catch maps the
        /// in-progress stage (Begin, Connected, PreparingFile, Transferring, VerifyingFile,
        /// FirmwareCheck, UpgradingDevice, Rebooting) to its Failed value, and End is set once
        /// Connect finishes.
        /// </summary>
        public enum SetupStages
        {
            Idle,
            Begin,
            BeginFailed,

            //First step, try connect
            Connected,
            ConnectedFailed,

            //Parse the file, and send the file length to the remote device
            PreparingFile,
            PreparingFileFailed,
            PreparingFileComplete,

            //Send the hash,and transfer the file to the remote device, verify it being sent
            Transferring,
            TransferFailed,
            TransferComplete,

            //Wait for the remote device to verify the file
            VerifyingFile,
            VerifyFileFailed,
            VerifyFileComplete,

            //Wait for the remote device to check the firmware
            FirmwareCheck,
            FirmwareCheckFailed,
            FirmwareCheckComplete,

            //Wait for the remote device to apply the firmware
            UpgradingDevice,
            UpgradingDeviceFailed,
            UpgradingDeviceComplete,

            //The process has been completed
            Rebooting,
            RebootFailed,
            RebootComplete,
            Complete,
            End,
            Stopped
        }

        #region Events
        public event EventHandler<UpgradeFeedbackEventArgs> UpgradeFeedback;
        /// <summary>
        /// Raises UpgradeFeedback and echoes the message to the console prefixed with the device
        /// address; with no subscriber the message is neither raised nor printed.
        /// </summary>
        protected virtual void OnUpgradeFeedback(UpgradeFeedbackEventArgs e)
        {
            EventHandler<UpgradeFeedbackEventArgs> handler = UpgradeFeedback;
            if (handler != null)
            {
                handler(this, e);
                Console.WriteLine($"{IpAddress}: {e.Message}");
            }
        }

        public event EventHandler<SetupStageFeedbackEventArgs> SetupStageFeedback;
        protected virtual void OnSetupStage(SetupStageFeedbackEventArgs e)
        {
            EventHandler<SetupStageFeedbackEventArgs> handler = SetupStageFeedback;
            if (handler != null) handler(this, e);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Created by Connect and closed by Stop or near the end of Connect; SendPacket writes only
        /// while it is non-null and connected.
        /// </summary>
        private TcpClient client;
        /// <summary>
        /// Stream of client, read by ReadWaitAsync and written by SendPacket and SendLargePacket
        /// through WriteAsync.
        /// </summary>
        private NetworkStream currentStream;
        // Bytes read past the frame that ReadWaitAsync returned; they begin the next frame.
        private readonly List<byte> _received = new List<byte>();

        const uint _udpHeader = 8;
        const uint _tcpHeader = 20;
        /// <summary>
        /// 65535 - 8 = 65527: the largest chunk BuildDataPackets accepts, the largest frame payload
        /// SendPacket accepts and the client's send buffer size; ReadWait uses the same buffer
        /// size.
        /// </summary>
        const uint _maxUdpTransferSize = 65535 - _udpHeader;
        const uint _maxTcpTransferSize = 65535 - _tcpHeader;
        private SetupStages _setupStage;
        /// <summary>
        /// Every assignment raises SetupStageFeedback, even when the value is unchanged; only this
        /// class can set it.
        /// </summary>
        public SetupStages SetupStage
        {
            get
            {
                return _setupStage;
            }
            private set
            {
                _setupStage = value;
                OnSetupStage(new SetupStageFeedbackEventArgs { Stage = value });
            }
        }

        public string IpAddress { get; private set; }
        public string FirmwarePath { get; private set; }
        public string FirmwareFile { get; private set; }
        /// <summary>
        /// Optional pre-split chunks from the second Init overload; when non-empty,
        /// BuildDataPackets sends these instead of splitting the file.
        /// </summary>
        public List<List<byte>> Chunks { get; private set; }
        /// <summary>
        /// When true, Connect issues an extra reboot command after the device has answered pings
        /// again.
        /// </summary>
        public bool RequiresReboot { get; private set; }
        /// <summary>
        /// Begin does nothing until an Init overload has set this.
        /// </summary>
        bool _isInit = false;
        #endregion

        public UpgradeProcess()
        {
            _isInit = false;
            SetupStage = SetupStages.Idle;
        }

        /// <summary>
        /// Closes the connection and marks the run Stopped. Connect does not check for Stopped, so
        /// a run still in progress fails on its next read or write and ends by setting End.
        /// </summary>
        public void Stop()
        {
            if(client != null)
            {
                client.Close();
                client = null;
                currentStream = null;
            }
            SetupStage = SetupStages.Stopped;
        }

        /// <summary>
        /// Stores the target and file for Begin. Chunks is left untouched, so chunks from an
        /// earlier call to the second overload are still used.
        /// </summary>
        public void Init(string host, string file, bool additionalReboot = false)
        {
            IpAddress = host;
            FirmwareFile = file;
            RequiresReboot = additionalReboot;
            _isInit = true;
        }

        /// <summary>
        /// Also supplies the chunks to transfer; the file is still read for its length and its
        /// hash.
        /// </summary>
        public void Init(string host, string file, List<List<byte>> chunks, bool additionalReboot = false)
        {
            IpAddress = host;
            FirmwareFile = file;
            Chunks = chunks;
            RequiresReboot = additionalReboot;
            _isInit = true;
        }

        /// <summary>
        /// Starts the run without returning a task, so callers follow it only through the events.
        /// Connect catches exceptions from its steps itself.
        /// </summary>
        public async void Begin()
        {
            if (_isInit)
            {
                SetupStage = SetupStages.Begin;
                // The device port is fixed at 9898.
                await Connect(IpAddress, 9898, RequiresReboot);
            }
        }
        #region helpers
        /// <summary>
        /// Decodes as ASCII only the bytes one read returned, at most 1024.
        /// </summary>
        private async Task<string> ReadStringAsync(NetworkStream stream)
        {
            byte[] data = new byte[1024];
            int size = await stream.ReadAsync(data, 0, data.Length);
            return Encoding.ASCII.GetString(data, 0, size);
        }

        /// <summary>
        /// Hands back the whole 1024-byte array; positions past the bytes read hold zero.
        /// </summary>
        private async Task<byte[]> ReadAsync(NetworkStream stream)
        {
            byte[] data = new byte[1024];
            int size = await stream.ReadAsync(data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Returns the bytes that arrived in one read, at most 65527. Returns null when nothing
        /// completes within the timeout.
        /// </summary>
        private byte[] ReadWait(NetworkStream stream, TimeSpan time)
        {
            byte[] data = new byte[65527];
            var result = stream.BeginRead(data, 0, data.Length, null, null);
            bool success = result.AsyncWaitHandle.WaitOne(time);
            if (!success)
            {
                return null;
            }
            // EndRead gives the byte count that trims the buffer; a count of 0 means the peer
            // closed the stream, and ReadWaitAsync stops reading on that.
            return data.Take(stream.EndRead(result)).ToArray();
        }

        /// <summary>
        /// Returns one frame: reads on while the bytes held are a frame's start without its whole
        /// length, and keeps the bytes past the frame for the next call, so frames that arrive
        /// together or split across reads are each returned. Returns what it holds on timeout, or
        /// null when that is nothing. ProcessReceivedData treats null as a failed read.
        /// </summary>
        private async Task<byte[]> ReadWaitAsync(NetworkStream stream, TimeSpan time)
        {
            // Works on the shared buffer itself, not a copy, so leftover bytes persist between
            // calls.
            List<byte> reader = _received;
            await Task.Run(() =>
            {
                // Example: the 6 bytes 02 00 00 00 04 01 arrive; the length field says 4, so 12
                // bytes are needed and the loop reads again. Bytes that do not start with 0x02 end
                // the loop at once, since nothing says how many to wait for.
                while (reader.Count == 0 || (reader[0] == 0x02 && (reader.Count < 5 || reader.Count < 8 + FrameLength(reader))))
                {
                    byte[] data = ReadWait(stream, time);
                    // A timed-out or empty read ends the wait with whatever is held.
                    if (data == null || data.Length == 0) break;
                    reader.AddRange(data);
                }
            });
            // Two frames of 12 and 9 bytes held together give take = 12; the 9 stay in _received
            // for the next call. A non-0x02 start or fewer than 5 bytes hands over everything
            // held.
            int take = reader.Count >= 5 && reader[0] == 0x02 ? Math.Min(reader.Count, 8 + FrameLength(reader)) : reader.Count;
            byte[] frame = reader.Take(take).ToArray();
            reader.RemoveRange(0, take);
            if (frame.Length > 0) return frame;
            else return null;
        }

        /// <summary>
        /// The payload length in a frame's big-endian length field (bytes 1 to 4).
        /// </summary>
        private static int FrameLength(List<byte> frame)
        {
            // Example: bytes 00 00 01 2C give 300. The caller must already hold at least five
            // bytes.
            return (frame[1] << 24) | (frame[2] << 16) | (frame[3] << 8) | frame[4];
        }

        private async Task WriteAsync(NetworkStream stream, byte[] message)
        {
            await stream.WriteAsync(message, 0, message.Length);
            stream.Flush();
        }

        /// <summary>
        /// The byte count is message.Length; ASCII encodes one byte per character, so the two
        /// counts agree.
        /// </summary>
        private async Task WriteAsync(NetworkStream stream, string message)
        {
            await stream.WriteAsync(Encoding.ASCII.GetBytes(message), 0, message.Length);
            stream.Flush();

        }


        /// <summary>
        /// Reads the whole file into RawBytes for the hash, then takes the transfer chunks from
        /// Chunks when supplied or splits the file itself. A missing file throws
        /// FileNotFoundException and a size outside 1 to 65527 throws ArgumentOutOfRangeException,
        /// which Connect's catch reports as PreparingFileFailed.
        /// </summary>
        public async Task<FileToSendInfo> BuildDataPackets(string file, uint maxPacketSize)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException();
            }

            if (maxPacketSize == 0 || maxPacketSize > _maxUdpTransferSize)
            {
                throw new ArgumentOutOfRangeException(nameof(maxPacketSize), maxPacketSize, $"Packet size required needs to be greater 0 and less then {_maxUdpTransferSize}.");
            }

            var fileInfo = new FileToSendInfo
            {
                File = new FileInfo(file)
            };

            // Have our file ready to send
            byte[] fileBytes = File.ReadAllBytes(file);
            fileInfo.RawBytes.AddRange(fileBytes);

            // Supplied chunks are used as they are; maxPacketSize is not applied to them.
            if(Chunks != null && Chunks.Count > 0)
            {
                fileInfo.DataPackets = Chunks;
            } else
            {
                OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Starting to process file" });
                // Split our bytes into packets of at most maxPacketSize
                fileInfo.DataPackets = await SplitToSublists(fileBytes, (int)maxPacketSize);
                OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = $"File processed, buffer contains {fileInfo.DataPackets.Count} items" });

            }
            return fileInfo;
        }

        /// <summary>
        /// Groups byte i under key i / maxPacketSize, giving chunks in file order on a thread-pool
        /// thread. Example: 10 bytes with size 4 give chunks of 4, 4 and 2; an empty array gives no
        /// chunks. BuildDataPackets has already rejected a size of 0, which would divide by zero
        /// here.
        /// </summary>
        public static async Task<List<List<byte>>> SplitToSublists(byte[] source, int maxPacketSize)
        {
            List<List<byte>> lists = new List<List<byte>>();
            await Task.Run(() =>
            {
                lists = source
                    .Select((x, i) => new { Index = i, Value = x })
                    .GroupBy(x => x.Index / maxPacketSize)
                    .Select(x => x.Select(v => v.Value).ToList())
                    .ToList();
            });
            return lists;
        }
        /// <summary>
        /// Builds the big-endian frame length from the machine's byte order. On a little-endian
        /// machine 300 gives GetBytes 2C 01 00 00 and so on, returned as 00 00 01 2C; bits above
        /// the low 32 are dropped.
        /// </summary>
        public static byte[] CalculateLengthToByteArray(long length)
        {
            byte[] tempBytes = BitConverter.GetBytes(length);
            return new byte[] { tempBytes[3], tempBytes[2], tempBytes[1], tempBytes[0] };
        }

        /// <summary>
        /// Adds every byte into a byte that wraps past 255, so the result is the sum modulo 256 and
        /// the 0xFF mask leaves it unchanged. Example: 0xF0 + 0x20 = 0x110, giving 0x10. An empty
        /// array gives 0.
        /// </summary>
        public static byte CalculateChecksum(byte[] msg)
        {
            byte mask = 0xFF;
            byte size = 0;

            for (int i = 0; i < msg.Length; i++)
            {
                size += msg[i];
            }

            mask = (byte)(mask & size);

            return mask;
        }

        /// <summary>
        /// BitConverter.ToString gives dash-separated hex pairs such as 02-00-00-00-04; print
        /// echoes them to the console after the given prefix.
        /// </summary>
        public static string ConvertByteToHex(byte[] bytes, bool print = false, string console = "")
        {

            string raw = BitConverter.ToString(bytes);
            if (print) Console.WriteLine(console + raw);
            return raw;
        }
        #endregion

        #region Packets
        /// <summary>
        /// Builds the frame as length then type, appends the payload, sums those bytes for the
        /// checksum, then wraps the result in 0x02 and 0x04. Example: type 0x01 with payload 31 32
        /// 33 34 gives length 00 00 00 04, checksum 4+1+0x31+0x32+0x33+0x34 = 0xCF, frame 02 00 00
        /// 00 04 01 31 32 33 34 CF 04, 8 bytes longer than the payload.
        /// </summary>
        private async Task SendPacket(ProtocolType type, byte[] payload)
        {
            ParsedPacket packet = new ParsedPacket();
            List<byte> sendPacket = new List<byte>();
            packet.ProtocolType = type;
            packet._ProtocolType = (byte)type;
            // The type byte goes in first so that the length can be inserted ahead of it.
            sendPacket.Add((byte)packet.ProtocolType);

            switch (type)
            {
                case ProtocolType.SendHash:
                    // Option 1: Calculate the MD5 hash of what the packet will bring with it
                    using (MD5 md5Hash = MD5.Create())
                    {
                        // compute the hash of the hole payload
                        var hash = md5Hash.ComputeHash(payload);
                        // For SendHash the frame carries the 16-byte MD5 digest in place of the
                        // data, so a whole file fits in one small frame.
                        packet.Payload = hash;
                        packet.Length = packet.Payload.Length;
                        packet._Length = CalculateLengthToByteArray(packet.Length);
                        sendPacket.InsertRange(0, packet._Length);
                    }
                    break;
                default:
                    // Option 2: Just send what is inside the packet
                    // 4 bytes to build the length of the packet
                    packet.Payload = payload;
                    packet.Length = packet.Payload.Length;
                    packet._Length = CalculateLengthToByteArray(packet.Length);
                    sendPacket.InsertRange(0, packet._Length);
                    break;
            }
            // Checked after the hash step, so only the bytes actually framed count; a large
            // SendHash input still passes as its 16-byte digest.
            if (packet.Payload.Length > _maxUdpTransferSize)
            {
                throw new ArgumentOutOfRangeException(nameof(payload), payload.Length, "Payload size is too large.");
            }

            sendPacket.AddRange(packet.Payload);

            //1 byte for the checksum
            packet.Checksum = CalculateChecksum(sendPacket.ToArray());
            // The checksum covers the length, type and payload only, taken before the start and
            // stop bytes are added; ProcessReceivedData checks the same span.
            sendPacket.Add(packet.Checksum);

            //1 byte protocol start 
            sendPacket.Insert(0, 0x02);

            //1 byte protocol stop
            sendPacket.Add(0x04);


            // With no connected client the frame is built but nothing is written and no error is
            // raised.
            if (client != null && client.Connected)
            {
                await WriteAsync(currentStream, sendPacket.ToArray());
                ConvertByteToHex(sendPacket.ToArray(), true, "Sending: ");
            }
        }


        /// <summary>
        /// Encodes the text as ASCII; Connect uses this for the decimal file length and the
        /// single-byte completion payload.
        /// </summary>
        private async Task SendPacket(ProtocolType type, string message)
        {

            byte[] bytes = Encoding.ASCII.GetBytes(message);
            await SendPacket(type, bytes);
        }

        /// <summary>
        /// Checks one frame from ReadWaitAsync and returns it decoded, or null with a console note
        /// for a null input, wrong start byte, wrong stop byte, checksum mismatch or unknown type
        /// byte. Connect treats every null the same as an unanswered read.
        /// </summary>
        private ParsedPacket ProcessReceivedData(byte[] receivedData)
        {
            ParsedPacket result = null;
            if (receivedData != null)
            {
                //1 - Check if payload contained a valid protocol start-stop
                if (receivedData[0] == 0x02)
                {
                    //2 - Obtaining the length of the payload
                    byte[] lengthInfo = { receivedData[1], receivedData[2], receivedData[3], receivedData[4] };
                    // The length field is big-endian; reversing it on little-endian hosts lets
                    // ToInt32 read it.
                    if (BitConverter.IsLittleEndian) Array.Reverse(lengthInfo);
                    int length = BitConverter.ToInt32(lengthInfo, 0);

                    // Keeps 8 + length bytes: start, four length bytes, type, payload, checksum
                    // and stop; length 4 keeps 12 bytes with the stop byte at index 11. If fewer
                    // bytes arrived, reading the stop byte throws, and Connect's catch handles
                    // that like a failed read.
                    var strippedPayload = receivedData.Take(8 + length).ToList();
                    ConvertByteToHex(strippedPayload.ToArray(), true, "Received: ");

                    //3 - Check if end of the stream has been asked for
                    if (strippedPayload[7 + length] == 0x04)
                    {
                        //4 - Removing the start and end bytes
                        var removeStartEndBytes = new List<byte>();
                        var justPayload = new List<byte>();
                        // Skips the start byte and keeps length, type and payload, the span the
                        // checksum was computed over.
                        removeStartEndBytes.AddRange(strippedPayload.Skip(1).Take((length + 5)));
                        // The payload alone, after the four length bytes and the type byte.
                        justPayload.AddRange(removeStartEndBytes.Skip(5).Take(length));

                        //5 - Calculating whether checksum and calculated payload are the same
                        if (CalculateChecksum(removeStartEndBytes.ToArray()) == strippedPayload[6 + length])
                        {

                            // Only type bytes 0x01 to 0x0C pass; any other byte yields null.
                            if (Enum.IsDefined(typeof(ProtocolType), (int)strippedPayload[5]))
                            {
                                // PayloadAsString decodes the payload as ASCII; Connect compares
                                // it with the single byte 0x15.
                                result = new ParsedPacket()
                                {
                                    _Length = lengthInfo,
                                    Length = length,
                                    ProtocolType = (ProtocolType)strippedPayload[5],
                                    _ProtocolType = strippedPayload[5],
                                    Payload = justPayload.ToArray(),
                                    PayloadAsString = Encoding.ASCII.GetString(justPayload.ToArray(), 0, justPayload.ToArray().Length),
                                    Checksum = strippedPayload[6 + length],
                                };
                                Console.WriteLine("Received (OK!)");
                            }
                            else
                            {
                                Console.WriteLine("Received (Could not parse {Protocol Type})");
                            }
                        }
                        else
                        {
                            Console.WriteLine("Received Failed (Bad Checksum)");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Received Failed (Bad End Byte)");
                    }
                }
                else
                {
                    Console.WriteLine("Received Failed (Bad Start Byte)");
                }
            }
            else
            {
                Console.WriteLine("Received Failed (Null Received)");
            }
            return result;
        }

        /// <summary>
        /// Writes each chunk straight to the stream with no frame header, checksum or stop byte,
        /// reporting progress before each write.
        /// </summary>
        private async Task SendLargePacket(ProtocolType type, List<List<byte>> payload)
        {
            int sentCount = 1;
            string lastMessage = string.Empty;
            foreach (var packet in payload)
            {
                // sentCount starts at 1, so the first report is already one chunk's share and the
                // last one is 100. For example, 4 chunks give 25, 50, 75, 100.
                var percent = Convert.ToInt32((double)sentCount / payload.Count * 100);
                // Only a changed percentage is reported: with 300 chunks, chunks 1 to 3 give 0.33,
                // 0.67 and 1.0, rounded to 0, 1 and 1, so chunk 3 reports nothing.
                if($"Transferring... {percent}%" != lastMessage)
                {
                    lastMessage = $"Transferring... {percent}%";
                    OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = lastMessage, Percentage = percent });
                }

                await WriteAsync(currentStream, packet.ToArray());
                sentCount++;
            }
        }
        #endregion
        /// <summary>
        /// Makes at most retries attempts, each with a 200 ms timeout and a 1 s pause between
        /// failures. With 120 retries that is up to about 144 s. retries of 0 or 1 gives a single
        /// attempt.
        /// </summary>
        public async Task<bool> PingDevice(string host, int retries)
        {
            using Ping pingSender = new Ping();
            // Each ping carries a 32-byte buffer and must not be fragmented.
            PingOptions options = new PingOptions();
            options.DontFragment = true;
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            int timeout = 200;
            var loop = 0;
            PingReply reply;
            do
            {

                reply = await pingSender.SendPingAsync(host, timeout, buffer, options);
                loop++;
                if (reply.Status == IPStatus.Success)
                {
                    Console.WriteLine("Address: {0}", reply.Address.ToString());
                    Console.WriteLine("RoundTrip time: {0}", reply.RoundtripTime);
                    Console.WriteLine("Time to live: {0}", reply.Options.Ttl);
                    Console.WriteLine("Don't fragment: {0}", reply.Options.DontFragment);
                    Console.WriteLine("Buffer size: {0}", reply.Buffer.Length);
                    return true;
                }
                else
                {
                    // loop counts the attempts made; the loop only ever leaves through this break
                    // or the success return, since the do-while condition sees only failed
                    // replies.
                    if (loop >= retries) break;
                    else await Task.Delay(1000);
                }
            } while (reply.Status != IPStatus.Success);
            return false; //timeout
        }

        /// <summary>
        /// Runs the whole upgrade as one chain in which each step checks the reply frame and throws
        /// a bare Exception when it is null, carries the single byte 0x15 or has the wrong type.
        /// The nine isSuccess flags record the connect, file preparation, length, hash, data
        /// completion, integrity, upgrade state, ping and final disconnect; Complete is set only
        /// when all nine are true.
        /// </summary>
        private async Task Connect(string ip, int port, bool additionalReboot)
        {
            OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Beginning Upgrade" });
            try
            {
                bool[] isSuccess = new bool[9];
                client = new TcpClient();
                // The send buffer matches the largest chunk BuildDataPackets produces here.
                client.SendBufferSize = (int)_maxUdpTransferSize;
                
    
                bool successConnect = false;
                // BeginConnect is waited on for up to 10 s on a thread-pool thread; if it does not
                // finish, the SocketException surfaces through the await while the stage is still
                // Begin, so the catch reports BeginFailed.
                await Task.Run(() =>
                {
                    var result = client.BeginConnect(ip, port, null, null);
                    successConnect = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10));
                    if (!successConnect)
                    {
                        throw new SocketException();
                    }
                });
                

                if (successConnect)
                {
                    isSuccess[0] = true;
                    // ==================================================
                    SetupStage = SetupStages.Connected;
                    OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Connected" });

                    currentStream = client.GetStream();
                    // Bytes left over from an earlier connection must not be read as the start of
                    // this connection's first reply.
                    _received.Clear();

                    OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Preparing file..." });
                    SetupStage = SetupStages.PreparingFile;
                    // Chunks are at most 65527 bytes, the largest size BuildDataPackets allows.
                    var toSend = await BuildDataPackets(FirmwareFile, _maxUdpTransferSize);
                    isSuccess[1] = true;
                    OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Payload Buffer Complete..." });
                    SetupStage = SetupStages.PreparingFileComplete;

                    // ==================================================
                    SetupStage = SetupStages.Transferring;
                    // The length goes out as the decimal ASCII text of the file's size; a
                    // 1048576-byte file sends the seven characters 1048576.
                    OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Sending payload length..." });
                    await SendPacket(ProtocolType.SendMessageLength, toSend.File.Length.ToString());
                    // Each of these replies gets 1 s; an empty wait yields null,
                    // ProcessReceivedData returns null and the matching else branch throws.
                    var readResult = await ReadWaitAsync(currentStream, TimeSpan.FromMilliseconds(1000));
                    var parsed = ProcessReceivedData(readResult);

                    // A reply passes only if it parsed, its payload is not the single byte 0x15
                    // and its type is the one expected at this step; the same test repeats for
                    // each later reply.
                    if (parsed != null && parsed.PayloadAsString != "\x15" && parsed.ProtocolType == ProtocolType.ReceivedMessageLength)
                    {
                        isSuccess[2] = true;
                        OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Sending hash..." });
                        // SendPacket reduces the whole file to its MD5 digest, taken from RawBytes
                        // even when the chunks came from Init.
                        await SendPacket(ProtocolType.SendHash, toSend.RawBytes.ToArray());
                        readResult = await ReadWaitAsync(currentStream, TimeSpan.FromMilliseconds(1000));
                        parsed = ProcessReceivedData(readResult);
                        if (parsed != null && parsed.PayloadAsString != "\x15" && parsed.ProtocolType == ProtocolType.ReceivedHash)
                        {
                            isSuccess[3] = true;
                            // RawBytes is not read again after the hash, so the file copy is
                            // released before the chunks go out.
                            toSend.RawBytes.Clear();

                            OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Transferring file..." });
                            await SendLargePacket(ProtocolType.SendData, toSend.DataPackets);
                            await Task.Delay(1000);
                            // The completion frame carries one byte, 0x00, and its reply must be
                            // ReceivedDataComplete.
                            await SendPacket(ProtocolType.SendDataCompletion, "\x00");
                            readResult = await ReadWaitAsync(currentStream, TimeSpan.FromMilliseconds(1000));
                            parsed = ProcessReceivedData(readResult);

                            if (parsed != null && parsed.PayloadAsString != "\x15" && parsed.ProtocolType == ProtocolType.ReceivedDataComplete)
                            {
                                isSuccess[4] = true;

                                OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Transfer Complete" });
                                SetupStage = SetupStages.TransferComplete;
                                // ==================================================
                                OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Verifying File Integrity..." });

                                SetupStage = SetupStages.VerifyingFile;

                                // From here the device sends frames unprompted; the integrity and
                                // firmware checks each get 30 s.
                                readResult = await ReadWaitAsync(currentStream, TimeSpan.FromSeconds(30));
                                parsed = ProcessReceivedData(readResult);
                                if (parsed != null && parsed.PayloadAsString != "\x15" && parsed.ProtocolType == ProtocolType.ReceivedFileIntegrity)
                                {
                                    isSuccess[5] = true;
                                    OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "File Integrity Check Complete" });
                                    SetupStage = SetupStages.VerifyFileComplete;
                                    // ==================================================
                                    OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Verifying correct firmware for upgrade..." });

                                    SetupStage = SetupStages.FirmwareCheck;
                                    readResult = await ReadWaitAsync(currentStream, TimeSpan.FromSeconds(30));
                                    parsed = ProcessReceivedData(readResult);
                                    if (parsed != null && parsed.PayloadAsString != "\x15" && parsed.ProtocolType == ProtocolType.ReceivedCorrectFirmware)
                                    {
                                        OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Firmware is correct" });
                                        SetupStage = SetupStages.FirmwareCheckComplete;
                                        // ==================================================
                                        OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Device is upgrading..." });

                                        SetupStage = SetupStages.UpgradingDevice;
                                        // Reads frames for up to 2 minutes each while progress
                                        // frames arrive. A ReceivedUpgradeState frame breaks out;
                                        // a frame of any other valid type also ends the loop, and
                                        // the lines after it read one more frame.
                                        do
                                        {
                                            readResult = await ReadWaitAsync(currentStream, TimeSpan.FromMinutes(2));
                                            parsed = ProcessReceivedData(readResult);
                                            if (parsed == null || parsed.PayloadAsString == "\x15") throw new Exception();
                                            if (parsed.ProtocolType == ProtocolType.ReceivedUpgradeState)
                                            {
                                                break;
                                            }
                                            else if(parsed.ProtocolType == ProtocolType.ReceivedUpgradeProgress)
                                            {

                                                // Payload byte 0 is the percentage; TryParse on its
                                                // decimal text succeeds for every byte value 0 to
                                                // 255.
                                                if (int.TryParse(parsed.Payload[0].ToString(), out int percent))
                                                {
                                                    OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = $"Device is upgrading... {percent}%", Percentage = percent });
                                                }
                                            }
                                        } while (parsed.ProtocolType == ProtocolType.ReceivedUpgradeProgress);
                                        // After a break on ReceivedUpgradeState, readResult still
                                        // holds that frame and is parsed again below; otherwise a
                                        // fresh frame is read and must be ReceivedUpgradeState.
                                        if(parsed.ProtocolType != ProtocolType.ReceivedUpgradeState)
                                            readResult = await ReadWaitAsync(currentStream, TimeSpan.FromMinutes(2));
                                        parsed = ProcessReceivedData(readResult);
                                        if (parsed != null && parsed.PayloadAsString != "\x15" && parsed.ProtocolType == ProtocolType.ReceivedUpgradeState)
                                        {
                                            isSuccess[6] = true;
                                            OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Upgrade Complete" });
                                            SetupStage = SetupStages.UpgradingDeviceComplete;

                                            // Percentages from here on (50, 75, 100) mark reboot
                                            // phases, not device progress.
                                            OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Waiting for target device to reboot...", Percentage = 50 });

                                            SetupStage = SetupStages.Rebooting;
                                            // ==================================================
                                            readResult = await ReadWaitAsync(currentStream, TimeSpan.FromMinutes(2));
                                            // Waits up to 2 minutes for the
                                            // ReceivedTargetRebooting frame before pinging.
                                            parsed = ProcessReceivedData(readResult);
                                            if (parsed != null && parsed.PayloadAsString != "\x15" && parsed.ProtocolType == ProtocolType.ReceivedTargetRebooting)
                                            {
                                                // After 10 s, PingDevice makes up to 120 attempts; a
                                                // device that never answers leaves isSuccess[7]
                                                // false with no exception, so the run ends without
                                                // Complete and without RebootFailed.
                                                await Task.Delay(10000);
                                                Console.WriteLine($"{ip}: Listening for ping...");
                                                var rebootStatus = await PingDevice(ip, 120);
                                                isSuccess[7] = rebootStatus;
                                                if (rebootStatus)
                                                {
                                                    OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Target has rebooted", Percentage = 75 });
                                                    SetupStage = SetupStages.RebootComplete;
                                                }

                                                await Task.Delay(3000);
                                                // isSuccess[8] is set only when the client still
                                                // reports Connected here, so a dropped connection
                                                // also keeps the run from Complete.
                                                if (client != null && client.Connected)
                                                {
                                                    if(additionalReboot)
                                                    {
                                                        // The extra reboot calls ConnectTelnet on port 9900
                                                        // after a further 15 s; an exception from it reaches
                                                        // the catch while the stage is RebootComplete,
                                                        // giving the generic message, or Rebooting if the
                                                        // ping failed, giving RebootFailed.
                                                        await Task.Delay(15000);
                                                        Console.WriteLine($"{ip}: Performing additional reboot");

                                                        await Hacker.TelnetShell.ConnectTelnet(ip, 9900,
                                                            Hacker.TelnetShell.Command.Reboot);
                                                    }
                                                    isSuccess[8] = true;
                                                    client.Close();
                                                    Console.WriteLine($"{ip}: Disconnected");
                                                }
                                                // All nine flags, including ping and disconnect,
                                                // must be true; the firmware check sets no flag of
                                                // its own.
                                                if (isSuccess.All(b => b == true))
                                                {
                                                    SetupStage = SetupStages.Complete;
                                                    OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Upgrade completed successfully", Percentage = 100 });
                                                }
                                            }
                                            else
                                            {
                                                throw new Exception(); //Unable to read, timeout
                                            }
                                        }
                                        else
                                        {
                                            throw new Exception(); //Unable to read, timeout
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception(); //Unable to read, timeout
                                    }
                                }
                                else
                                {
                                    throw new Exception(); //Unable to read, timeout
                                }

                            }
                            else
                            {
                                throw new Exception(); //Unable to read, timeout
                            }
                        }
                        else
                        {
                            throw new Exception(); //Unable to read, timeout
                        }
                    }
                    else
                    {
                        throw new Exception(); //Unable to read, timeout
                    }
                    // ==================================================
                }
                else
                {
                    SetupStage = SetupStages.ConnectedFailed;
                }
            }
            catch (Exception e)
            {
                // Maps the stage current when the exception was thrown to its Failed value.
                // Example: no reply to the hash frame throws while the stage is Transferring,
                // giving TransferFailed and Transfer Failed.... Stages with no case, such as
                // RebootComplete, keep their value and get the generic message.
                switch (SetupStage)
                {
                    case SetupStages.Begin:
                        SetupStage = SetupStages.BeginFailed;
                        OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Upgrade Failed..." });
                        break;
                    case SetupStages.Connected:
                        SetupStage = SetupStages.ConnectedFailed;
                        OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Connection Failed..." });
                        break;
                    case SetupStages.PreparingFile:
                        SetupStage = SetupStages.PreparingFileFailed;
                        OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Preparing File Failed..." });
                        break;
                    case SetupStages.Transferring:
                        SetupStage = SetupStages.TransferFailed;
                        OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Transfer Failed..." });
                        break;
                    case SetupStages.VerifyingFile:
                        SetupStage = SetupStages.VerifyFileFailed;
                        OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Verify File Failed..." });
                        break;
                    case SetupStages.FirmwareCheck:
                        SetupStage = SetupStages.FirmwareCheckFailed;
                        OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Firmware Check Failed..." });
                        break;
                    case SetupStages.UpgradingDevice:
                        SetupStage = SetupStages.UpgradingDeviceFailed;
                        OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Upgrading Device Failed..." });
                        break;
                    case SetupStages.Rebooting:
                        SetupStage = SetupStages.RebootFailed;
                        OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Reboot Target Failed..." });
                        break;

                    default:
                        OnUpgradeFeedback(new UpgradeFeedbackEventArgs() { Message = "Upgrade Failed..." });
                        break;
                }
                Console.WriteLine(e.Message);
                // The connection is not used after a failure.
                client?.Close();
            }
            // Reached once the try block completes or the catch finishes, so End follows the last
            // reported stage and fires SetupStageFeedback once more.
            SetupStage = SetupStages.End;
        }
    }
}
