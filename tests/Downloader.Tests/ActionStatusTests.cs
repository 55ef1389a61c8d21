using Downloader.StatisticsMessaging;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Downloader.Tests
{
    public class ActionStatusTests
    {
        [Fact]
        public void Messages_ReachTheServerInOrder_AndAFailedSendDoesNotThrow()
        {
            var run = new StubRun();
            // No server is listening yet and Initialize has not been called, so this send cannot
            // reach anyone; the test fails if it throws.
            ActionStatus.SendStatus(Status.GeneralError);
            ActionStatus.Stop();

            string logFile = Path.Combine(run.Work, "MobiGame.log");
            System.IO.File.WriteAllText(logFile, "Error 1620.");
            using (var server = run.StartServer())
            {
                ActionStatus.Initialize("install-1", "1.0.0.0", "http://referrer", true, "hwid-1", "Default", "com.example.game");
                ActionStatus.SendStatus(Status.Start);
                ActionStatus.SendException(new InvalidOperationException("broken"));
                ActionStatus.SendFile(logFile, FileMessage.UploadFileType.MsiLog);
                // Stop is called before the log is read, and the assertions expect all three
                // messages to be in it by then.
                ActionStatus.Stop();
                var messages = run.Messages();
                server.Kill();

                Assert.Equal(new[] { "status", "exception", "file" }, messages.Select(m => (string)m["type"]));
                Assert.Equal("Start", (string)messages[0]["status"]);
                Assert.Equal("broken", (string)messages[1]["message"]);
                Assert.Equal("Error 1620.", (string)messages[2]["Content"]);
                Assert.All(messages, m => Assert.Equal("install-1|hwid-1|com.example.game|True",
                    string.Join("|", m["installId"], m["hwid"], m["apkPackageName"], m["isVirtualizationEnabled"])));
            }
        }
    }
}
