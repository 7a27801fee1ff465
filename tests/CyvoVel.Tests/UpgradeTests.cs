using CyvoVel.Upgrade;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Xunit;
using static CyvoVel.Upgrade.UpgradeProcess;
using StandIn = DeviceStandIn.DeviceStandIn;

namespace CyvoVel.Tests
{
    [Collection("Device stand-in")]
    public class UpgradeTests
    {
        /// <summary>
        /// A firmware image: a zip holding the version.xml the program and the device read.
        /// </summary>
        private static string MakeImage()
        {
            // A GUID name keeps parallel runs apart; each test deletes its own file.
            string path = Path.Combine(Path.GetTempPath(), $"fw-{Guid.NewGuid():N}.img");
            // The entry path is where the program and the device look for version.xml. The build
            // date is day-month-year, so 01-06-2026 is reported as 1 June 2026.
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry("firmware/soltedex/cfg/system/device/version.xml").Open()))
                writer.Write("<version><system><major>3</major><minor>2</minor><minor2>1</minor2></system><build_date>01-06-2026</build_date></version>");
            return path;
        }

        private static List<SetupStages> Run(string host, string image, List<List<byte>> chunks = null)
        {
            UpgradeProcess upgrade = new UpgradeProcess();
            List<SetupStages> stages = new List<SetupStages>();
            // SetupStageFeedback may be raised off the test thread, so the list is locked both
            // when adding and when reading.
            upgrade.SetupStageFeedback += (s, e) => { lock (stages) stages.Add(e.Stage); };
            // Passing chunks replaces the bytes sent, as TransferThatDoesNotMatchItsHashFails
            // does; otherwise an empty list is passed.
            upgrade.Init(host, image, chunks ?? new List<List<byte>>());
            upgrade.Begin();
            // End comes last on both the success and failure paths, so it marks the finish either
            // way.
            Assert.True(SpinWait.SpinUntil(() => { lock (stages) return stages.Contains(SetupStages.End); }, TimeSpan.FromSeconds(60)));
            return stages;
        }

        [Fact]
        public void UpgradeCompletesAndDiscoveryReportsTheNewFirmware()
        {
            string image = MakeImage();
            using (StandIn standIn = new StandIn(DiscoveryTests.SampleDevices()))
            {
                List<SetupStages> stages = Run("127.0.0.3", image);
                // This is the full stage order of a successful upgrade.
                Assert.Equal(new[] { SetupStages.Begin, SetupStages.Connected, SetupStages.PreparingFile, SetupStages.PreparingFileComplete, SetupStages.Transferring,
                    SetupStages.TransferComplete, SetupStages.VerifyingFile, SetupStages.VerifyFileComplete, SetupStages.FirmwareCheck, SetupStages.FirmwareCheckComplete,
                    SetupStages.UpgradingDevice, SetupStages.UpgradingDeviceComplete, SetupStages.Rebooting, SetupStages.RebootComplete, SetupStages.Complete, SetupStages.End }, stages);

                var device = DiscoveryTests.Search(standIn, ObviFen.DnakeHeartbeat.DiscoveryType.Soltedex, 2).devices.Single(d => d.MAC == "02:00:00:00:00:03");
                // Discovery reports 3.2.1 from major, minor and minor2 in version.xml.
                Assert.Equal(("3.2.1", new DateTime(2026, 6, 1)), (device.Firmware, device.BuildDate));
            }
            File.Delete(image);
        }

        [Fact]
        public void TransferThatDoesNotMatchItsHashFails()
        {
            string image = MakeImage();
            byte[] altered = File.ReadAllBytes(image);
            // Flipping all bits of one byte changes the hash. The image on disk stays as it was,
            // and only the bytes sent are altered.
            altered[altered.Length / 2] ^= 0xFF;
            using (StandIn standIn = new StandIn(DiscoveryTests.SampleDevices()))
            {
                List<SetupStages> stages = Run("127.0.0.3", image, new List<List<byte>> { altered.ToList() });
                Assert.Equal(new[] { SetupStages.VerifyingFile, SetupStages.VerifyFileFailed, SetupStages.End }, stages.TakeLast(3));
            }
            File.Delete(image);
        }

        [Fact]
        public void NoDeviceEndsInConnectionFailure()
        {
            string image = MakeImage();
            Assert.Equal(new[] { SetupStages.ConnectedFailed, SetupStages.End }, Run("127.0.0.250", image).TakeLast(2));
            File.Delete(image);
        }
    }
}
