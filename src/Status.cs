namespace Downloader
{
    /// <summary>
    /// The steps that the downloader reports to the statistics server.
    /// </summary>
    public enum Status
    {
        GeneralError,
        DownloaderInitialization,
        DownloaderEnterSilentMode,
        Start,
        Completed,
        UserCancellation,
        MSIInstallationError,
        MsiInstallerInsufficientPermission,
        DownloaderDotNetStartInstallation,
        DownloaderDotNetCompleteInstallation,
        DownloaderDotNetInstallationFailed,
        ThirdPartySoftwareStartInstallation,
        ThirdPartySoftwareInstalled,
        ThirdPartySoftwareFailed
    }
}
