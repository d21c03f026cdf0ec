/*
 * Supplies NetSparkle's updater interface as WPF windows that all share one frozen application
 * icon. Init stores the updater and subscribes to its DownloadFinished event, and Shutdown
 * unsubscribes through that stored instance, so Init must run first. When a download finishes, the
 * install prompt is shown at once. Toasts are disabled. The appcast-failure, unknown-installer,
 * skipped-version and up-to-date notices show nothing, while a download error opens a message box.
 */
using NetSparkleUpdater;
using NetSparkleUpdater.Interfaces;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace GalviDex.Updater;

internal class UpdaterUIFactory : IUIFactory
{
    private SparkleUpdater? _sparkle;
    private readonly ImageSource _applicationIcon;
    public bool HideReleaseNotes { get; set; }
    public bool HideSkipButton { get; set; }
    public bool HideRemindMeLaterButton { get; set; }

    public string? ReleaseNotesHTMLTemplate { get; set; }

    public string? AdditionalReleaseNotesHeaderHTML { get; set; }

    public UpdaterUIFactory(ImageSource applicationIcon)
    {
        _applicationIcon = applicationIcon;
        // Freezing makes the shared icon read-only so every window built by this factory can use
        // it across threads; Freeze throws InvalidOperationException if the source cannot be
        // frozen.
        _applicationIcon.Freeze();
    }

    public bool CanShowToastMessages(SparkleUpdater sparkle) => false;

    public IDownloadProgress CreateProgressWindow(SparkleUpdater sparkle, AppCastItem item)
    {
        var window = new AppDownloadProgressWindow
        {
            Icon = _applicationIcon,
        };
        return window;
    }

    public IUpdateAvailable CreateUpdateAvailableWindow(SparkleUpdater sparkle, List<AppCastItem> updates, bool isUpdateAlreadyDownloaded = false)
    {
        var window = new UpdateAvailableWindow(updates, isUpdateAlreadyDownloaded)
        {
            Icon = _applicationIcon,
        };

        return window;
    }

    public void Init(SparkleUpdater sparkle)
    {
        _sparkle = sparkle;
        _sparkle.DownloadFinished += OnDownloadFinished;
    }

    private void OnDownloadFinished(AppCastItem item, string path)
    {
        // pretend that the user is at the install screen to auto-install
        _sparkle!.ShowUpdateNeededUI(true);
    }

    public void ShowCannotDownloadAppcast(SparkleUpdater sparkle, string appcastUrl)
    {

    }

    public ICheckingForUpdates ShowCheckingForUpdates(SparkleUpdater sparkle)
    {
        var window = new CheckingForUpdatesWindow
        {
            Icon = _applicationIcon,
        };
        return window;
    }

    public void ShowDownloadErrorMessage(SparkleUpdater sparkle, string message, string appcastUrl)
    {
        MessageBox.Show(message, "Failed to download!");
    }

    public void ShowToast(SparkleUpdater sparkle, List<AppCastItem> updates, System.Action<List<AppCastItem>> clickHandler)
    {

    }

    public void ShowUnknownInstallerFormatMessage(SparkleUpdater sparkle, string downloadFileName)
    {

    }

    public void ShowVersionIsSkippedByUserRequest(SparkleUpdater sparkle)
    {

    }

    public void ShowVersionIsUpToDate(SparkleUpdater sparkle)
    {

    }

    public void Shutdown(SparkleUpdater sparkle)
    {
        // Unsubscribes through the field set by Init rather than the sparkle argument, so Shutdown
        // needs Init to have run.
        _sparkle!.DownloadFinished -= OnDownloadFinished;
    }
}
