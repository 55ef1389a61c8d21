/*
 * The constructor queues downloads for what the machine lacks and keeps an InstallData for each at
 * the same index as its file. Those downloads are .NET 4.5.1 when its registry Release is below
 * 378675, the MSI unless the emulator is installed, and each third-party installer. The first
 * SetVisibleCore call starts the work once: on a background thread, or straight to the
 * installation queue when there is nothing to download. Downloader and queue events arrive off the
 * UI thread, so every UI change goes through BeginInvoke or Invoke. When every file has reported,
 * the completed ones go to InstallationQueue in order, and its final event closes the form.
 */
using Downloader.ProgressEstimation;
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Downloader
{
    /// <summary>
    /// Downloads what the machine lacks, shows the progress, installs the files one after another and closes.
    /// In quiet mode the window is never shown, and the same work runs.
    /// </summary>
    public partial class MainForm : Form
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const int DotNetFramework451Release = 378675;

        private readonly AsyncDownloader downloader = new AsyncDownloader { LocalDirectory = Program.localAppDataTempPath };
        // What to install from each of the downloader's files, in the same order: .NET before the MSI.
        private readonly List<InstallData> installs = new List<InstallData>();
        private readonly HashSet<File> finishedFiles = new HashSet<File>();
        private bool started;
        /// <summary>
        /// Starts at -1, so the first progress event, even at 0%, draws the bar.
        /// </summary>
        private int shownPercentage = -1;

        public MainForm()
        {
            InitializeComponent();

            if (IsDotNetFramework451Missing())
            {
                downloader.AddFile(Program.DotNetFramework451Url);
                AddInstall(InstallData.DownloadFileType.DotNet, "/q /norestart");
            }

            if (!Program.emulatorInstalled)
            {
                downloader.AddFile(Program.msiUrl, Program.isMSINeedResume);
                AddInstall(InstallData.DownloadFileType.MSI,
                    string.Format("SILENTMODE=\"{0}\" SILENTMODEARG=\"{1}\"", Program.silentMode, Program.silentModeArg));
            }

            foreach (var installer in Program.thirdPartySoftwareManager.Installers)
            {
                downloader.AddFile(installer.Url);
                AddInstall(InstallData.DownloadFileType.ThirdPartySoftware, installer.Arguments);
            }

            downloader.DownloadingProgressChanged += Downloader_DownloadingProgressChanged;
            downloader.DownloadingFileCompleted += Downloader_DownloadingFileCompleted;
            InstallationQueue.StartInstall += InstallationQueue_StartInstall;
            InstallationQueue.CompleteInstall += InstallationQueue_CompleteInstall;
            InstallationQueue.AllFilesInstalledEvent += InstallationQueue_AllFilesInstalledEvent;
            // Closing the form, including through the final install event, aborts any download
            // still running.
            FormClosing += (sender, e) => downloader.AbortDownloading();
        }

        /// <summary>
        /// Reports GeneralError and then the exception itself, and shows a box only outside quiet
        /// mode.
        /// </summary>
        public static void UIThreadException(object sender, ThreadExceptionEventArgs t)
        {
            log.Error("UI thread exception.", t.Exception);
            ActionStatus.SendStatus(Status.GeneralError);
            ActionStatus.SendException(t.Exception);

            if (!Program.isQuietMode)
                MessageBox.Show(string.Format("Exception: {0}. At: {1}.", t.Exception.Message, t.Exception.StackTrace), "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        protected override void SetVisibleCore(bool value)
        {
            // Runs once, on the first visibility change, so showing and hiding the form never
            // restarts the work.
            if (!started)
            {
                started = true;
                // BeginInvoke and Invoke need a window handle, and in quiet mode the form is never
                // shown, so the handle is created here.
                CreateHandle();
                if (downloader.Files.Count == 0)
                {
                    // With nothing downloaded, no file event will ever come, so the queue is
                    // started at once with a count of 0.
                    InstallationQueue.ExecuteInstallation(0);
                }
                else
                {
                    new Thread(downloader.StartDownload) { IsBackground = true }.Start();
                }
            }

            // In quiet mode the base call always gets false, so the window stays hidden while the
            // work runs.
            base.SetVisibleCore(value && !Program.isQuietMode);
        }

        private static bool IsDotNetFramework451Missing()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                // A missing key, a missing value or a value that is not an int counts as missing.
                // For example, 378674 counts as missing and 378675 as present.
                return !(key?.GetValue("Release") is int release) || release < DotNetFramework451Release;
            }
        }

        private void AddInstall(InstallData.DownloadFileType fileType, string arguments)
        {
            // Takes the path from Files.Last(), so it must follow its AddFile at once to keep
            // installs[i] paired with Files[i].
            installs.Add(new InstallData
            {
                FileType = fileType,
                ProcessStartInfo = new ProcessStartInfo(downloader.Files.Last().LocalPath, arguments) { UseShellExecute = false }
            });
        }

        private void ShowStatus(string text)
        {
            BeginInvoke((Action)(() => lblStatus.Text = text));
        }

        private void Downloader_DownloadingProgressChanged(object sender, EventArgs e)
        {
            ProgressEstimationManager.Measure(downloader, false);
            int percentage = downloader.ProgressPercentage;
            // Exchange stores the new value and returns the old one, so 41 after 41 posts nothing
            // and 42 after 41 posts one redraw.
            if (Interlocked.Exchange(ref shownPercentage, percentage) != percentage)
            {
                BeginInvoke((Action)ShowProgress);
            }
        }

        private void ShowProgress()
        {
            // Read again on the UI thread, so the value may be newer. It is capped at 100 because
            // ProgressBar throws above its default maximum of 100.
            int percentage = downloader.ProgressPercentage;
            progressBar.Value = Math.Min(percentage, 100);
            lblStatus.Text = string.Format("Downloading: {0}%, {1} MB, {2}. Time remaining: {3}",
                percentage, downloader.ProgressMBytes, downloader.AvgBandwidth, ProgressEstimationManager.Estimate);
        }

        private void Downloader_DownloadingFileCompleted(object sender, EventArgs e)
        {
            var file = (File)sender;
            // A failed file still counts toward the finished total; it is only left out of the
            // installs.
            if (!file.IsComplete)
            {
                log.Error(string.Format("Downloading of '{0}' has failed.", file.UrlPath));
                if (!Program.isQuietMode)
                    Invoke((Action)(() => MessageBox.Show(this, string.Format("Can't download {0}.", file.UrlPath), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error)));
            }

            List<InstallData> downloaded;
            lock (finishedFiles)
            {
                // A duplicate report adds nothing, and every report but the last returns here.
                // With 3 files, the first two return and the third goes on.
                if (!finishedFiles.Add(file) || finishedFiles.Count < downloader.Files.Count)
                {
                    return;
                }

                // The index pairs each install with its file, so failed downloads drop out and the
                // order is kept.
                downloaded = installs.Where((install, index) => downloader.Files[index].IsComplete).ToList();
            }

            ProgressEstimationManager.Measure(downloader, true);
            // The installs are queued outside the lock.
            downloaded.ForEach(InstallationQueue.Add);
            InstallationQueue.ExecuteInstallation(downloaded.Count);
        }

        private void InstallationQueue_StartInstall(object sender, EventArgs e)
        {
            ShowStatus(string.Format("Installing {0}...", Path.GetFileName((string)sender)));
        }

        private void InstallationQueue_CompleteInstall(object sender, InstallCompleteEventargs e)
        {
            ShowStatus(string.Format("{0} is installed with exit code {1}.", Path.GetFileName((string)sender), e.ExitCode));

            // Exit code 0, 1602 (cancelled by the user) and 3010 (restart required) pass; any
            // other exit code from the .NET installer opens FormDotNetInstall, except in quiet
            // mode.
            if (e.FileType == InstallCompleteEventargs.DownloadFileType.DotNet && e.ExitCode != 0 && e.ExitCode != 1602 && e.ExitCode != 3010 && !Program.isQuietMode)
            {
                // Invoke blocks the queue's thread until the dialog is closed.
                Invoke((Action)(() =>
                {
                    using (var formDotNetInstall = new FormDotNetInstall())
                    {
                        formDotNetInstall.ShowDialog(this);
                    }
                }));
            }
        }

        private void InstallationQueue_AllFilesInstalledEvent(object sender, EventArgs e)
        {
            BeginInvoke((Action)(() =>
            {
                if (!InstallationQueue.IsMsiInstalled && !Program.isQuietMode)
                    MessageBox.Show(this, "MobiGame is not installed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                Close();
            }));
        }
    }
}
