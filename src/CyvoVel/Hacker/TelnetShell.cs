using System;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CyvoVel.Hacker
{
    /// <summary>
    /// Sends a command to a device's telnet shell.
    /// </summary>
    public static class TelnetShell
    {
        public enum Command { Reboot }

        public enum Status { Successful, ConnectionError, Error }

        /// <summary>
        /// Connects to host:port (waiting at most 3 s), sends the command as a line and closes.
        /// </summary>
        public static async Task<Status> ConnectTelnet(string host, int port, Command cmd)
        {
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    Task connect = client.ConnectAsync(host, port);
                    if (await Task.WhenAny(connect, Task.Delay(3000)) != connect || connect.IsFaulted) return Status.ConnectionError;
                }
                catch (Exception)
                {
                    return Status.ConnectionError;
                }
                try
                {
                    byte[] line = Encoding.ASCII.GetBytes(cmd.ToString().ToLower() + "\r\n");
                    await client.GetStream().WriteAsync(line, 0, line.Length);
                    await client.GetStream().FlushAsync();
                    return Status.Successful;
                }
                catch (Exception)
                {
                    return Status.Error;
                }
            }
        }
    }
}
