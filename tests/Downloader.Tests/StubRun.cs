using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Downloader.Tests
{
    /// <summary>
    /// One run of Downloader.exe as its users run it, through stubs/run, in a folder of its own.
    /// </summary>
    class StubRun
    {
        /// <summary>
        /// Found once, by walking up parent folders from the test output folder until one holds
        /// stubs/run.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// A fresh GUID per instance keeps every run's files apart.
        /// </summary>
        public readonly string Work = Path.Combine(Path.GetTempPath(), "downloader-tests", Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Defaults to a file inside Work; a test can set it to another run's path to share
        /// registry state.
        /// </summary>
        public string RegistryPath;
        /// <summary>
        /// Passed to the stub script as STUB_FAIL, with null sent as an empty string.
        /// </summary>
        public string Fail;

        public StubRun()
        {
            RegistryPath = Path.Combine(Work, "registry");
            Directory.CreateDirectory(Path.Combine(Work, "app"));
            foreach (string name in new[] { "Downloader.exe", "Downloader.exe.config", "log4net.dll", "Newtonsoft.Json.dll" })
            {
                // Copies the built program into this run's own app folder, so Setting edits a
                // private config.
                System.IO.File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(Work, "app", name));
            }
        }

        public string[] QuietArgs => new[] { "/q", Folder("tmp"), Folder("profile"), Folder("desktop"), Folder("localappdata") };

        public string Folder(string name) => Path.Combine(Work, name);

        public void Setting(string key, string value)
        {
            string path = Path.Combine(Work, "app", "Downloader.exe.config");
            XDocument config = XDocument.Load(path);
            // Single throws if the key is missing or appears twice, so only keys already in the
            // config can be set.
            config.Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == key).SetAttributeValue("value", value);
            config.Save(path);
        }

        public void Data(string path, byte[] content)
        {
            // Paths are relative to the data folder that StartServer serves.
            string full = Path.Combine(Work, "data", path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            System.IO.File.WriteAllBytes(full, content);
        }

        public Process Start(params string[] args)
        {
            // Each argument is wrapped in double quotes so folder paths reach the script as single
            // words.
            var start = new ProcessStartInfo("bash", string.Join(" ", new[] { Path.Combine(Root, "stubs", "run") }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false
            };
            start.EnvironmentVariables["DOWNLOADER_DIR"] = Path.Combine(Work, "app");
            start.EnvironmentVariables["STUB_WORK"] = Work;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = RegistryPath;
            start.EnvironmentVariables["HOME"] = Folder("home");
            if (args.Length == 0)
            {
                // A quiet run takes its folders from its arguments, and keeps the temporary folder, where Mono puts named pipes.
                start.EnvironmentVariables["TMPDIR"] = Folder("tmp");
            }

            start.EnvironmentVariables["STUB_FAIL"] = Fail ?? string.Empty;
            // Without XDG_DATA_HOME, local application data falls back to the HOME set above.
            start.EnvironmentVariables.Remove("XDG_DATA_HOME");
            // The tmp folder exists before the process starts, for both kinds of run.
            Directory.CreateDirectory(Folder("tmp"));
            return Process.Start(start);
        }

        public int Run(params string[] args)
        {
            using (Process process = Start(args))
            {
                // Waits at most 180 seconds, then fails the test.
                Assert.True(process.WaitForExit(180000), "Downloader did not exit.");
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Starts the stand-in server alone, on the port of the settings, serving the data folder.
        /// </summary>
        public Process StartServer()
        {
            Directory.CreateDirectory(Folder("data"));
            // The server gets the data folder to serve, port 8765 and the file it appends
            // statistics messages to.
            var server = Process.Start(new ProcessStartInfo("python3",
                string.Format("\"{0}\" \"{1}\" 8765 \"{2}\"", Path.Combine(Root, "stubs", "server.py"), Folder("data"), Path.Combine(Work, "statistics.log")))
            {
                UseShellExecute = false
            });
            // Tries to connect up to 50 times, 100 ms apart, about five seconds in all, and
            // returns the server whether or not a connection succeeded.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    new System.Net.Sockets.TcpClient("127.0.0.1", 8765).Close();
                    break;
                }
                catch (System.Net.Sockets.SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }

            return server;
        }

        /// <summary>
        /// Each line of statistics.log is parsed as one JSON object.
        /// </summary>
        public List<JObject> Messages() => Lines("statistics.log").Select(JObject.Parse).ToList();

        public List<string> Statuses() => Messages().Where(m => (string)m["type"] == "status").Select(m => (string)m["status"]).ToList();

        public List<string> Installs() => Lines("installs.log");

        public string Log(string localAppData) => System.IO.File.ReadAllText(Path.Combine(localAppData, "logs", "Downloader.log"));

        private List<string> Lines(string name)
        {
            string path = Path.Combine(Work, name);
            // A log that was never written reads as an empty list.
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllLines(path).ToList() : new List<string>();
        }

        private static string FindRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!System.IO.File.Exists(Path.Combine(folder, "stubs", "run")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }

            return folder;
        }
    }
}
