/*
 * Builds JSON statistics messages and posts them to StatisticsUrl from one background thread. Each
 * message is a copy of the context set by Initialize, plus the step's type and UTC time, with the
 * caller's fields merged over them; messages queued before Initialize carry an empty context. Send
 * starts the sender thread and a new queue on first use, under the sync lock. Stop drains and ends
 * that thread, and the next Send starts a fresh one. A post that fails is logged and dropped.
 */
using Downloader.StatisticsMessaging;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Net;
using System.Reflection;
using System.Threading;

namespace Downloader
{
    /// <summary>
    /// Reports the downloader's steps to the statistics server. Messages go from a background queue,
    /// so no caller waits on the network.
    /// </summary>
    public static class ActionStatus
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly string StatisticsUrl = ConfigurationManager.AppSettings["StatisticsUrl"];
        private static readonly object sync = new object();
        /// <summary>
        /// Replaced whole by Initialize and only copied by Send, so queued messages keep the
        /// context they were built with.
        /// </summary>
        private static JObject context = new JObject();
        private static BlockingCollection<JObject> queue;
        private static Thread sender;

        public static void Initialize(string installId, string version, string referrerUrl, bool isVirtualizationEnabled,
            string hwid, string emulatorType, string apkPackageName)
        {
            // Each property is named after its parameter, e.g. "installId".
            context = JObject.FromObject(new { installId, version, referrerUrl, isVirtualizationEnabled, hwid, emulatorType, apkPackageName });
        }

        public static void SendStatus(Status status)
        {
            Send("status", JObject.FromObject(new { status = status.ToString() }));
        }

        public static void SendException(Exception exception)
        {
            // A null exception gives null "message" and "exception" fields rather than throwing.
            Send("exception", JObject.FromObject(new { message = exception?.Message, exception = exception?.ToString() }));
        }

        public static void SendFile(string path, FileMessage.UploadFileType fileType)
        {
            // The FileMessage constructor reads the file, so an unreadable file is logged here and
            // nothing is queued.
            try
            {
                Send("file", JObject.FromObject(new FileMessage(path, fileType)));
            }
            catch (Exception e)
            {
                log.Error(string.Format("Can't read file '{0}' to send it.", path), e);
            }
        }

        /// <summary>
        /// Sends what is queued, then ends the sender.
        /// </summary>
        public static void Stop()
        {
            // Holds the same lock as Send, so no Add can reach a queue whose adding is complete;
            // Send callers wait until the join ends.
            lock (sync)
            {
                if (sender == null)
                {
                    return;
                }

                queue.CompleteAdding();
                // Returns only after every queued message has been posted or has failed, however
                // slow the network is.
                sender.Join();
                sender = null;
            }
        }

        private static void Send(string type, JObject body)
        {
            // Copying the context keeps the shared object unchanged; body properties with the same
            // names as context ones are merged over them.
            var message = new JObject(context) { ["type"] = type, ["time"] = DateTime.UtcNow };
            message.Merge(body);

            lock (sync)
            {
                if (sender == null)
                {
                    queue = new BlockingCollection<JObject>();
                    // A background thread does not keep the process alive, so messages still
                    // queued at exit without Stop are lost.
                    sender = new Thread(Post) { IsBackground = true };
                    // The queue is passed in, so the thread drains the collection it started with
                    // even after the field is replaced.
                    sender.Start(queue);
                }

                queue.Add(message);
            }
        }

        private static void Post(object messages)
        {
            // Blocks while the queue is empty, and ends once CompleteAdding has been called and
            // every item is taken.
            foreach (JObject message in ((BlockingCollection<JObject>)messages).GetConsumingEnumerable())
            {
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        client.UploadString(StatisticsUrl, message.ToString(Formatting.None));
                    }
                }
                catch (Exception e)
                {
                    // There is no retry, and the loop goes on to the next message.
                    log.Warn(string.Format("Can't send '{0}' to the statistics server.", message["type"]), e);
                }
            }
        }
    }
}
