using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Downloader.Tests
{
    public class AsyncDownloaderTests
    {
        /// <summary>
        /// 100000 leaves a third of the 300000-byte file on disk, and 300000 leaves the whole file,
        /// so the second case starts with nothing left to fetch.
        /// </summary>
        [Theory]
        [InlineData(100000)]
        [InlineData(300000)]
        public void Resume_CompletesAPartialFileWithARangeRequest(int downloaded)
        {
            var run = new StubRun();
            var content = new byte[300000];
            // The fixed seed makes the served content the same on every run.
            new Random(1).NextBytes(content);
            run.Data("msi/MobiGame.msi", content);
            string local = run.Folder("resume");
            Directory.CreateDirectory(local);
            System.IO.File.WriteAllBytes(Path.Combine(local, "MobiGame.msi"), content.Take(downloaded).ToArray());
            var downloader = new AsyncDownloader { LocalDirectory = local };
            downloader.AddFile("http://127.0.0.1:8765/msi/MobiGame.msi", true);
            var completed = new ManualResetEvent(false);
            int completions = 0;
            // Completions are counted so the test can check that the second StartDownload raises
            // no further event.
            downloader.DownloadingFileCompleted += (sender, e) => { completions++; completed.Set(); };

            bool finished;
            using (var server = run.StartServer())
            {
                downloader.StartDownload();
                // WaitOne gives up after 30 seconds and returns false, which fails the first
                // assertion.
                finished = completed.WaitOne(30000);
                // As after the machine resumes: a complete file is not downloaded again.
                downloader.StartDownload();
                server.Kill();
            }

            Assert.True(finished && downloader.IsAllFilesComplete);
            Assert.Equal(1, completions);
            Assert.Equal(content, System.IO.File.ReadAllBytes(Path.Combine(local, "MobiGame.msi")));
            Assert.Equal(100, downloader.ProgressPercentage);
        }
    }
}
