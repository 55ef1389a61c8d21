/*
 * Captures a log file's name, its type and its whole text when it is built, and ActionStatus
 * serializes it into a "file" message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.IO;

namespace Downloader.StatisticsMessaging
{
    /// <summary>
    /// A log file sent to the statistics server.
    /// </summary>
    public class FileMessage
    {
        public enum UploadFileType
        {
            DotNetLog,
            MsiLog
        }

        public string FileName { get; }
        /// <summary>
        /// Writes the type as its name, such as "MsiLog", instead of its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public UploadFileType FileType { get; }
        public string Content { get; }

        public FileMessage(string path, UploadFileType fileType)
        {
            FileName = Path.GetFileName(path);
            FileType = fileType;
            // Throws when the file can't be read, so no message is built.
            Content = System.IO.File.ReadAllText(path);
        }
    }
}
