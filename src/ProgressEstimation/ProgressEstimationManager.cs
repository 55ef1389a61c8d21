using System.Diagnostics;
using System.Threading;

namespace Downloader.ProgressEstimation
{
    /// <summary>
    /// Estimates the download's remaining time from the bandwidth that the downloader measures.
    /// </summary>
    static class ProgressEstimationManager
    {
        private const double MeasuringSeconds = 2;
        private static readonly Stopwatch measuring = new Stopwatch();

        /// <summary>
        /// Set once the estimate is known, at the latest when the download is complete.
        /// </summary>
        public static ManualResetEvent EstimateProvided { get; } = new ManualResetEvent(false);

        public static string Estimate { get; private set; } = string.Empty;

        /// <summary>
        /// Takes the downloader's progress; called on each of its progress and file events.
        /// </summary>
        public static void Measure(AsyncDownloader downloader, bool isDownloadFinished)
        {
            lock (measuring)
            {
                measuring.Start();
                if (isDownloadFinished)
                {
                    Estimate = "00 min 00 s";
                }
                else if (measuring.Elapsed.TotalSeconds >= MeasuringSeconds && downloader.TotalBytesReceived > 0)
                {
                    Estimate = downloader.AvgTimeRemaining;
                }
                else
                {
                    return;
                }

                EstimateProvided.Set();
            }
        }
    }
}
