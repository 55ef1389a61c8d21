namespace Downloader
{
    /// <summary>
    /// Data that the downloader reads from a JSON file on the server.
    /// </summary>
    public abstract class ApplicationDataBase
    {
    }

    /// <summary>
    /// The game's JSON.
    /// </summary>
    public class ApplicationData : ApplicationDataBase
    {
        public string ApkPackageName { get; set; }
        public string AppName { get; set; }
        public string ReferrerUrl { get; set; }
    }

    /// <summary>
    /// The Play Store's JSON.
    /// </summary>
    public class PlayStoreData : ApplicationDataBase
    {
    }
}
