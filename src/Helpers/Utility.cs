using log4net;
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Downloader.Helpers
{
    public static class Utility
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Writes the text to the file, making its folder and overwriting what is there.
        /// </summary>
        public static void ForceWriteFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
        }

        /// <summary>
        /// True when one of the servers answers a ping; with no servers, when a network is up.
        /// </summary>
        public static bool NetworkConnectionCheck(string[] servers)
        {
            if (servers == null || servers.Length == 0)
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }

            foreach (string server in servers)
            {
                try
                {
                    using (var ping = new Ping())
                    {
                        if (ping.Send(server.Trim(), 3000).Status == IPStatus.Success)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Debug(string.Format("Ping of '{0}' failed.", server), e);
                }
            }

            return false;
        }

        public static class Info
        {
            private static string installId;

            /// <summary>
            /// The machine's id: the same on every run on this machine.
            /// </summary>
            public static string Hwid
            {
                get
                {
                    string machine = string.Join("|", Environment.MachineName, Environment.ProcessorCount, Environment.Is64BitOperatingSystem);
                    using (var sha1 = SHA1.Create())
                    {
                        return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(machine))).Replace("-", string.Empty);
                    }
                }
            }

            /// <summary>
            /// The installation's id: made on the first run and kept in a file under the local application data folder.
            /// </summary>
            public static string InstallId
            {
                get
                {
                    if (installId == null)
                    {
                        string path = Path.Combine(Program.localAppDataPath, "installid");
                        if (!System.IO.File.Exists(path))
                        {
                            ForceWriteFile(path, Guid.NewGuid().ToString());
                        }

                        installId = System.IO.File.ReadAllText(path).Trim();
                    }

                    return installId;
                }
            }
        }
    }
}
