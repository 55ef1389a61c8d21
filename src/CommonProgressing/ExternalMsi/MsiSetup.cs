/*
 * Runs msiexec to install the package, logging verbosely to a .log file beside it, with /qn added
 * in quiet mode. The process starts inside the constructor. Its Exited handler stores the exit
 * code, disposes the process, then raises SetupComplete on a thread the caller does not choose.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CommonProgressing.ExternalMsi
{
    /// <summary>
    /// Installs an MSI package with Windows Installer, without blocking: SetupComplete is raised when it ends.
    /// </summary>
    public class MsiSetup
    {
        public string MsiFile { get; }
        public string LogFile { get; }
        public int ExitCode { get; private set; }

        public event EventHandler SetupComplete;

        public MsiSetup(string msiFile, string arguments, bool isQuietMode)
        {
            MsiFile = msiFile;
            // For example, C:\x\app.msi logs to C:\x\app.log.
            LogFile = Path.ChangeExtension(msiFile, ".log");

            string msiArguments = string.Format("/i \"{0}\" {1} /l*v \"{2}\"", msiFile, arguments, LogFile);
            if (isQuietMode)
            {
                msiArguments += " /qn";
            }

            var process = new Process
            {
                StartInfo = new ProcessStartInfo("msiexec", msiArguments) { UseShellExecute = false },
                EnableRaisingEvents = true
            };
            process.Exited += (sender, e) =>
            {
                // Read before Dispose, since a disposed process no longer gives its exit code.
                ExitCode = process.ExitCode;
                process.Dispose();
                SetupComplete?.Invoke(this, EventArgs.Empty);
            };
            process.Start();
        }
    }
}
