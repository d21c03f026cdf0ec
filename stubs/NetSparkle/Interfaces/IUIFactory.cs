// Stand-in for NetSparkleUpdater's IUIFactory (package not served): the windows and notices SparkleUpdater asks for.
namespace NetSparkleUpdater.Interfaces;

public interface IUIFactory
{
    /// <summary>
    /// Called once, when the updater is created with this factory.
    /// </summary>
    void Init(SparkleUpdater sparkle);

    /// <summary>
    /// Called when the updater is disposed.
    /// </summary>
    void Shutdown(SparkleUpdater sparkle);

    ICheckingForUpdates ShowCheckingForUpdates(SparkleUpdater sparkle);

    void ShowCannotDownloadAppcast(SparkleUpdater sparkle, string appcastUrl);

    void ShowVersionIsUpToDate(SparkleUpdater sparkle);

    void ShowVersionIsSkippedByUserRequest(SparkleUpdater sparkle);

    IUpdateAvailable CreateUpdateAvailableWindow(SparkleUpdater sparkle, List<AppCastItem> updates, bool isUpdateAlreadyDownloaded = false);

    IDownloadProgress CreateProgressWindow(SparkleUpdater sparkle, AppCastItem item);

    void ShowDownloadErrorMessage(SparkleUpdater sparkle, string message, string appcastUrl);

    void ShowUnknownInstallerFormatMessage(SparkleUpdater sparkle, string downloadFileName);
}
