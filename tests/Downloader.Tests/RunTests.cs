using Newtonsoft.Json.Linq;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace Downloader.Tests
{
    /// <summary>
    /// The jobs of Downloader.exe, each run as its users run it, against the stand-ins.
    /// </summary>
    public class RunTests
    {
        /// <summary>
        /// Returns the position of the first item that starts with prefix, and fails with the whole
        /// list when there is none; a prefix like "Start" would therefore also match any longer
        /// status beginning with it.
        /// </summary>
        private static int IndexOf(System.Collections.Generic.List<string> items, string prefix)
        {
            int index = items.FindIndex(item => item.StartsWith(prefix));
            Assert.True(index >= 0, prefix + " is missing from: " + string.Join(", ", items));
            return index;
        }

        [Fact]
        public void WindowMode_DownloadsInstallsInOrderAndCloses()
        {
            var run = new StubRun();

            // With no arguments Start points TMPDIR at the tmp folder, which is where the resume
            // folder is looked for below.
            Assert.Equal(0, run.Run());

            // Start sets HOME and removes XDG_DATA_HOME, so a window run's local application data
            // falls under HOME's .local/share.
            string localAppData = Path.Combine(run.Folder("home"), ".local", "share", "MobiGame");
            Assert.Contains("com.example.game", System.IO.File.ReadAllText(Path.Combine(localAppData, "game.json")));
            var statuses = run.Statuses();
            Assert.True(IndexOf(statuses, "DownloaderInitialization") < IndexOf(statuses, "DownloaderDotNetCompleteInstallation"));
            Assert.True(IndexOf(statuses, "DownloaderDotNetCompleteInstallation") < IndexOf(statuses, "Start"));
            Assert.True(IndexOf(statuses, "Start") < IndexOf(statuses, "ThirdPartySoftwareStartInstallation"));
            IndexOf(statuses, "Completed");
            IndexOf(statuses, "ThirdPartySoftwareInstalled");
            Assert.DoesNotContain("DownloaderEnterSilentMode", statuses);
            var installs = run.Installs();
            // Index 0 means the .NET installer is the first command recorded.
            Assert.Equal("NDP451-KB2858728-x86-x64-AllOS-ENU.exe /q /norestart", installs[0]);
            // The msiexec line is found by prefix and must end with the silent-mode properties and
            // a verbose log written into the resume folder.
            Assert.EndsWith("SILENTMODE=InstallApp SILENTMODEARG= /l*v " + Path.Combine(run.Folder("tmp"), "MobiGame_resume", "MobiGame.log"), installs[IndexOf(installs, "msiexec MobiGame.msi")]);
            Assert.Contains("ThirdPartySetup.exe /S", installs);
            Assert.True(System.IO.File.Exists(Path.Combine(run.Folder("tmp"), "MobiGame_resume", "Downloader.exe")), "The downloader is not copied into the resume folder.");
        }

        [Fact]
        public void QuietMode_InstallsIntoTheGivenFoldersAndAnswersThePipe()
        {
            var run = new StubRun();
            int answer;
            using (var process = run.Start(run.QuietArgs))
            {
                answer = -1;
                // Each attempt waits 100 ms for the pipe; a timeout or a ReadByte of -1 at end of
                // stream keeps answer at -1, so polling goes on until a byte arrives or the
                // process exits.
                while (answer == -1 && !process.HasExited)
                {
                    using (var pipe = new NamedPipeClientStream("stop-downloader-pipe"))
                    {
                        try
                        {
                            pipe.Connect(100);
                            answer = pipe.ReadByte();
                        }
                        catch (System.TimeoutException)
                        {
                        }
                    }
                }

                Assert.True(process.WaitForExit(180000));
                Assert.Equal(0, process.ExitCode);
            }

            // The byte read from the pipe must be 0 or 1; if the process exited before any was
            // read, answer stays -1 and this fails.
            Assert.InRange(answer, 0, 1);
            Assert.True(System.IO.File.Exists(Path.Combine(run.Folder("localappdata"), "game.json")));
            Assert.True(System.IO.File.Exists(Path.Combine(run.Folder("tmp"), "MobiGame.msi")));
            // Unlike the window run, a quiet run leaves no resume folder behind.
            Assert.False(Directory.Exists(Path.Combine(run.Folder("tmp"), "MobiGame_resume")));
            var statuses = run.Statuses();
            Assert.True(IndexOf(statuses, "DownloaderInitialization") < IndexOf(statuses, "DownloaderEnterSilentMode"));
            IndexOf(statuses, "Completed");
            // Single requires exactly one msiexec line, and it must end with /qn.
            Assert.EndsWith("/qn", run.Installs().Single(line => line.StartsWith("msiexec")));
        }

        [Fact]
        public void SecondRun_EmulatorInstalled_DownloadsNoMsiNorDotNet()
        {
            var first = new StubRun();
            Assert.Equal(0, first.Run(first.QuietArgs));
            // The second run reads the registry file written by the first, so it sees the emulator
            // the first run installed.
            var second = new StubRun { RegistryPath = first.RegistryPath };

            Assert.Equal(0, second.Run(second.QuietArgs));

            // Only the third-party installer runs this time.
            Assert.Equal(new[] { "ThirdPartySetup.exe /S" }, second.Installs());
            Assert.False(System.IO.File.Exists(Path.Combine(second.Folder("tmp"), "MobiGame.msi")));
            Assert.Contains("Emulator installed: True. Emulator version: 2.1.0", second.Log(second.Folder("localappdata")));
        }

        [Fact]
        public void CommonApp_FallsBackToTheDefaultJsonAndWritesItBackFilled()
        {
            var run = new StubRun();
            run.Setting("CommonApp", "true");
            // The {AppId} placeholder is filled from the AppId setting, as the logged url in the
            // error cases below shows.
            run.Setting("GameUrl", "http://127.0.0.1:8765/games/{AppId}.json");
            run.Setting("AppId", "com.example.common");
            run.Setting("GameTitle", "Common Game");
            run.Setting("Source", "http://127.0.0.1:8765/source");

            Assert.Equal(0, run.Run(run.QuietArgs));

            // The written file takes its name from AppId, and its fields are filled from the
            // settings above.
            var written = JObject.Parse(System.IO.File.ReadAllText(Path.Combine(run.Folder("localappdata"), "com.example.common.json")));
            Assert.Equal("com.example.common", (string)written["ApkPackageName"]);
            Assert.Equal("Common Game", (string)written["AppName"]);
            Assert.Equal("http://127.0.0.1:8765/source", (string)written["ReferrerUrl"]);
            Assert.Equal("com.example.common", (string)run.Messages().First()["apkPackageName"]);
        }

        [Fact]
        public void InstallFailures_AreReportedWithTheMsiLog()
        {
            // Fail reaches the stub script as STUB_FAIL; the statuses below expect the .NET, MSI
            // and third-party installs each to report failure.
            var run = new StubRun { Fail = "NDP451" };
            // At 1200000 bytes the MSI is not reported as too small, unlike the 1000-byte file in
            // the next test.
            run.Data("msi/MobiGame.msi", new byte[1200000]);
            run.Data("thirdparty/ThirdPartySetup.exe", new byte[100]);

            Assert.Equal(0, run.Run(run.QuietArgs));

            var statuses = run.Statuses();
            IndexOf(statuses, "DownloaderDotNetInstallationFailed");
            IndexOf(statuses, "MSIInstallationError");
            IndexOf(statuses, "ThirdPartySoftwareFailed");
            Assert.DoesNotContain("Completed", statuses);
            // Exactly one file message is expected, carrying the MSI log with its "Error 1620"
            // text.
            var file = run.Messages().Single(m => (string)m["type"] == "file");
            Assert.Equal("MsiLog", (string)file["FileType"]);
            Assert.Contains("Error 1620", (string)file["Content"]);
        }

        [Fact]
        public void SmallMsi_IsReportedAndTheOtherInstallsStillRun()
        {
            var run = new StubRun();
            run.Data("msi/MobiGame.msi", new byte[1000]);

            Assert.Equal(0, run.Run(run.QuietArgs));

            Assert.Contains("is lower than minimal allowed", (string)run.Messages().Single(m => (string)m["type"] == "exception")["message"]);
            Assert.Equal("ThirdPartySetup.exe /S", run.Installs().Last());
        }

        [Theory]
        [InlineData("GameUrl=;PlayStoreUrl=", null, "Game's json urls are not specified, quit.")]
        [InlineData("GameUrl=http://127.0.0.1:8765/games/missing.json", null, "Failed to read application data of: 'http://127.0.0.1:8765/games/missing.json', quit.")]
        [InlineData("CommonApp=true", null, "Failed to initialize common application.")]
        [InlineData("CommonApp=true;AppId=com.example.none;GameUrl=http://127.0.0.1:8765/games/{AppId}.json;DefaultUrl=http://127.0.0.1:8765/games/none.json", null, "Failed to read application data of: 'http://127.0.0.1:8765/games/com.example.none.json', quit.")]
        [InlineData("", "{}", "MSI url is empty.")]
        public void ErrorExits_QuitWithoutInstalling(string settings, string installerJson, string logged)
        {
            var run = new StubRun();
            foreach (string setting in settings.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                // The value is everything after the first '=', so "GameUrl=" sets an empty value.
                run.Setting(setting.Split('=')[0], setting.Substring(setting.IndexOf('=') + 1));
            }

            // "{}" replaces the served installer.json with one that has no MSI url.
            if (installerJson != null)
            {
                run.Data("installer.json", Encoding.UTF8.GetBytes(installerJson));
            }

            Assert.Equal(0, run.Run(run.QuietArgs));

            Assert.Contains(logged, run.Log(run.Folder("localappdata")));
            Assert.Empty(run.Installs());
            // DoesNotContain matches whole statuses, unlike the prefix match of IndexOf.
            Assert.DoesNotContain("Start", run.Statuses());
        }
    }
}
