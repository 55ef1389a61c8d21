using log4net;
using log4net.Appender;
using System.IO;
using System.Linq;

namespace Downloader
{
    internal static partial class Program
    {
        /// <summary>
        /// Moves the log files into the folder under the local application data path of the user.
        /// </summary>
        private static void ConfigureLog4NetFilePathToCurrentUserAppdata(string folder)
        {
            string logPath = Path.Combine(localAppDataPath, folder);
            Directory.CreateDirectory(logPath);

            foreach (FileAppender appender in LogManager.GetRepository().GetAppenders().OfType<FileAppender>())
            {
                appender.File = Path.Combine(logPath, Path.GetFileName(appender.File));
                appender.ActivateOptions();
            }
        }
    }
}
