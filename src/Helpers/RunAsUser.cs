using System.Diagnostics;

namespace Downloader.Helpers
{
    public static class RunAsUser
    {
        /// <summary>
        /// Starts a process for the user of the desktop, who runs the downloader.
        /// </summary>
        public static void RunAsDesktopUser(string fileName, string arguments, string workingDirectory, bool wait)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false };
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                startInfo.WorkingDirectory = workingDirectory;
            }

            using (Process process = Process.Start(startInfo))
            {
                if (wait)
                {
                    process.WaitForExit();
                }
            }
        }
    }
}
