using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObviFen
{
    /// <summary>
    /// An entry of this PC's ARP table.
    /// </summary>
    public class IPInfo
    {
        public IPInfo(string macAddress, string ipAddress)
        {
            MacAddress = macAddress;
            IPAddress = ipAddress;
        }

        public string MacAddress { get; private set; }

        public string IPAddress { get; private set; }

        /// <summary>
        /// Finds the MAC (any of ':', '-' or no separators) in the output of "arp -a" and gives
        /// its IP address, or null when the table does not hold it.
        /// </summary>
        public static IPInfo GetIPInfo(string macAddress)
        {
            // The normalised MAC must be 12 characters. For example "a-b-c-d-e-f" becomes
            // "0A0B0C0D0E0F". Any other length returns null without running arp.
            string mac = NormaliseMac(macAddress);
            if (mac.Length != 12) return null;
            try
            {
                // Windows output lines keep a trailing '\r' after the split on '\n'. Neither regex
                // is anchored, so the '\r' does not matter.
                foreach (string line in RunArp().Split('\n'))
                {
                    // Groups may have one or two hex digits, so a table entry normalises the same
                    // way as the argument does.
                    Match macMatch = Regex.Match(line, @"([0-9A-Fa-f]{1,2}[:-]){5}[0-9A-Fa-f]{1,2}");
                    Match ipMatch = Regex.Match(line, @"\d{1,3}(\.\d{1,3}){3}");
                    if (macMatch.Success && ipMatch.Success && NormaliseMac(macMatch.Value) == mac)
                    {
                        // The result carries the caller's MAC as given, not the form printed in
                        // the table.
                        return new IPInfo(macAddress, ipMatch.Value);
                    }
                }
            }
            catch (Exception)
            {
            }
            // A failure to start or read arp also ends here, so it gives null just like a missing
            // entry.
            return null;
        }

        private static string NormaliseMac(string mac)
        {
            if (string.IsNullOrEmpty(mac)) return string.Empty;
            string[] parts = mac.Split(':', '-');
            // Six groups are padded and joined, so "1:2:3:4:5:6" becomes "010203040506". Mixed ':'
            // and '-' separators also pass.
            if (parts.Length == 6) return string.Concat(parts.Select(p => p.PadLeft(2, '0'))).ToUpper();
            // Text without six groups is only upper-cased, so "aabbccddeeff" still gives 12
            // characters.
            return mac.ToUpper();
        }

        private static string RunArp()
        {
            ProcessStartInfo info = new ProcessStartInfo("arp", "-a")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(info))
            {
                // Read all the output before waiting. Waiting first can block once the redirected
                // pipe buffer fills.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
