// Stand-in for the intercom devices: plays the devices of a JSON file until Enter is pressed.
using System;
using System.IO;

namespace DeviceStandIn
{
    public static class Program
    {
        /// <summary>
        /// Arguments: [devices.json] [port]; the defaults are the sample file and port 19900.
        /// Point the program at it with OBVIFEN_DISCOVERY=127.0.0.1:19900.
        /// </summary>
        public static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "devices.json");
            int port = args.Length > 1 ? int.Parse(args[1]) : 19900;
            using (DeviceStandIn standIn = new DeviceStandIn(DeviceStandIn.LoadDevices(file), port))
            {
                Console.WriteLine($"Playing {standIn.Devices.Count} devices on {standIn.EndPoint}; Enter stops.");
                Console.ReadLine();
            }
        }
    }
}
