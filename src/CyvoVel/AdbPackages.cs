/*
 * Unpacks an adb tool set, bundled as a manifest resource, into a given directory and exposes the
 * paths to its platform-tools folder and adb.exe. Load records the directory, writes the resource
 * out as adb.zip, stops any running adb server through OrcADB, removes the previous adb folder and
 * then extracts the archive. The path properties depend on ApplicationDirectoryPath, which Load
 * sets. Load reports the outcome as a bool instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace CyvoVel
{
    public static class AdbPackages
    {
        public static string ApplicationDirectoryPath { get; set; }
        public static string DirectoryPath
        {
            get
            {
                // Paths are joined with no separator, so the base directory must end with one:
                // "C:\App\" gives "C:\App\adb\platform-tools".
                return $@"{AdbPackages.ApplicationDirectoryPath}adb\platform-tools";
            }
        }
        public static string LaunchPath
        {
            get
            {
                return $@"{AdbPackages.DirectoryPath}\adb.exe";
            }
        }
        public static async Task<bool> Load(string directory)
        {
            try
            {
                // This is set before the kill step, because LaunchPath is built from it.
                ApplicationDirectoryPath = directory;
                var zipPath = $@"{directory}adb.zip";
                var extractPath = $@"{directory}adb";

                if (File.Exists(zipPath)) { File.Delete(zipPath); }

                Assembly assembly = Assembly.GetExecutingAssembly();
                await Task.Run(() =>
                {
                    Stream stream = assembly.GetManifestResourceStream("CyvoVel.Hacker.adb.zip");
                    using BinaryReader reader = new BinaryReader(stream);

                    using FileStream fileStream = new FileStream(zipPath, FileMode.Create);
                    using BinaryWriter writer = new BinaryWriter(fileStream);
                    Byte[] bytes = new Byte[(int)stream.Length];
                    stream.Read(bytes, 0, (int)bytes.Length);
                    writer.Write(bytes);

                    reader.Close();
                    writer.Close();
                });

                try
                {
                    if (File.Exists(LaunchPath))
                    {
                        // The server is stopped only when both an adb.exe from an earlier
                        // extraction exists and a process named adb is running. The two-second
                        // pause gives it time to exit so its files can be deleted.
                        var process = Process.GetProcessesByName("adb");
                        if (process.Length > 0)
                        {
                            var client = new OrcADB
                            {
                                AdbPath = LaunchPath,
                            };

                            client.KillServer();

                            await Task.Delay(2000);
                        }
                    }

                }
                catch (Exception ex){ }

                try
                {
                    // The old folder is removed because ExtractToDirectory throws on files that
                    // already exist. If this delete fails, the extraction fails too and Load
                    // returns false.
                    if (Directory.Exists(extractPath)) { Directory.Delete(extractPath, true); }
                }
                catch (Exception ex) { }

                try
                {
                    await Task.Run(() =>
                    {
                        System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, extractPath);

                    });

                    return true;
                }
                catch (Exception ex)
                {
                    return false;
                }
              
            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing resource or a write error, also yields
                // false.
                return false;
            }
        }
    }
}
