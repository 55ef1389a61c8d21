using System.Configuration;

namespace Downloader.Helpers
{
    /// <summary>
    /// The app of a common downloader, one build for many games: its id, title and source come from the settings.
    /// </summary>
    public static class CommonAppData
    {
        public static string AppId { get; private set; }
        public static string GameTitle { get; private set; }
        public static string Source { get; private set; }

        public static bool Initialize()
        {
            AppId = ConfigurationManager.AppSettings["AppId"];
            GameTitle = ConfigurationManager.AppSettings["GameTitle"];
            Source = ConfigurationManager.AppSettings["Source"];

            return !string.IsNullOrEmpty(AppId);
        }

        /// <summary>
        /// Puts the app's id into the template url, in place of {AppId}.
        /// </summary>
        public static string ParseTemplateUrl(string url)
        {
            return url.Replace("{AppId}", AppId);
        }
    }
}
