using Microsoft.Win32;
using System;

namespace Downloader.Helpers
{
    /// <summary>
    /// What the downloader knows of the machine's system.
    /// </summary>
    public class SysInfo
    {
        /// <summary>
        /// The Windows product name, such as "Windows 7 Professional".
        /// </summary>
        public string OS { get; }

        public SysInfo(bool isQuietMode)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                OS = key?.GetValue("ProductName") as string ?? Environment.OSVersion.ToString();
            }
        }
    }
}
