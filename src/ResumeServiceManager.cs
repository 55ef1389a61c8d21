/*
 * Copies each top-level file of the startup folder into localAppDataTempPath, overwriting any file
 * there. Stop deletes the files of the same names, and leaves the folder and any other files in
 * it. StopDownloader kills every other process named Downloader.
 */
using log4net;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Downloader
{
    /// <summary>
    /// Keeps a copy of the downloader in the resume folder, from where a quiet run resumes the download.
    /// </summary>
    static class ResumeServiceManager
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void CopyFiles()
        {
            Directory.CreateDirectory(Program.localAppDataTempPath);
            foreach (string file in Directory.GetFiles(Application.StartupPath))
            {
                // The copy fails if a target file is open, for example in a downloader running
                // from that folder.
                System.IO.File.Copy(file, Path.Combine(Program.localAppDataTempPath, Path.GetFileName(file)), true);
            }

            log.Info(string.Format("Downloader is copied into '{0}'.", Program.localAppDataTempPath));
        }

        public static void Stop()
        {
            if (!Directory.Exists(Program.localAppDataTempPath))
            {
                return;
            }

            foreach (string file in Directory.GetFiles(Application.StartupPath))
            {
                // File.Delete does not throw for a file that is already gone.
                System.IO.File.Delete(Path.Combine(Program.localAppDataTempPath, Path.GetFileName(file)));
            }

            log.Info(string.Format("Downloader's copy is removed from '{0}'.", Program.localAppDataTempPath));
        }

        /// <summary>
        /// Ends the other running downloader and waits until it has exited.
        /// </summary>
        public static void StopDownloader()
        {
            int currentId = Process.GetCurrentProcess().Id;
            // Matches the process name without ".exe", so a copy running under another name is not
            // found.
            foreach (Process process in Process.GetProcessesByName("Downloader"))
            {
                using (process)
                {
                    if (process.Id != currentId)
                    {
                        log.Info(string.Format("Stopping the downloader process {0}.", process.Id));
                        process.Kill();
                        // Returns only after each killed process has exited.
                        process.WaitForExit();
                    }
                }
            }
        }
    }
}
