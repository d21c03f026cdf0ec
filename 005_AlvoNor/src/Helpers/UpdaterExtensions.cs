using System.Reflection;
using System.Windows;
using AlvoNor.Interfaces;
using BrariZo.Factories;
using Microsoft.Extensions.DependencyInjection;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;

namespace AlvoNor.Helpers;

/// <summary>
/// Starts the auto-updater for an app window: the newest release in the appcast named by the
/// MYSAFE_APPCAST_URL environment variable is offered once the window is shown. Without the
/// variable no check runs. The updater goes with the window.
/// </summary>
internal static class UpdaterExtensions
{
    internal const string APPCAST_URL_VARIABLE = "MYSAFE_APPCAST_URL";

    public static void InitializeUpdater(this IL8P8Window window)
    {
        var appcastUrl = Environment.GetEnvironmentVariable(APPCAST_URL_VARIABLE);
        if (string.IsNullOrEmpty(appcastUrl) || window is not Window wpfWindow)
            return;

        var sparkle = new SparkleUpdater(appcastUrl, new UpdaterUIFactory());
        wpfWindow.Loaded += async (_, _) => await sparkle.CheckForUpdatesAtUserRequest();
        wpfWindow.Closed += (_, _) => sparkle.Dispose();
    }

    /// <summary>
    /// The check runs in the background, so only an available update, a failed download and an
    /// unknown installer are shown, each in a message box. A finished download goes on to install,
    /// as in the agent's updater.
    /// </summary>
    private class UpdaterUIFactory : IUIFactory, ICheckingForUpdates, IDownloadProgress
    {
        public void Init(SparkleUpdater sparkle) => sparkle.DownloadFinished += (_, _) => sparkle.ShowUpdateNeededUI(true);
        public void Shutdown(SparkleUpdater sparkle) { }
        public ICheckingForUpdates ShowCheckingForUpdates(SparkleUpdater sparkle) => this;
        public void ShowCannotDownloadAppcast(SparkleUpdater sparkle, string appcastUrl) { }
        public void ShowVersionIsUpToDate(SparkleUpdater sparkle) { }
        public void ShowVersionIsSkippedByUserRequest(SparkleUpdater sparkle) { }
        public IDownloadProgress CreateProgressWindow(SparkleUpdater sparkle, AppCastItem item) => this;

        public IUpdateAvailable CreateUpdateAvailableWindow(SparkleUpdater sparkle, List<AppCastItem> updates, bool isUpdateAlreadyDownloaded = false)
        {
            return new UpdateAvailablePrompt(updates[0], isUpdateAlreadyDownloaded);
        }

        public void ShowDownloadErrorMessage(SparkleUpdater sparkle, string message, string appcastUrl)
        {
            MessageBox.Show(message, "MySafe", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowUnknownInstallerFormatMessage(SparkleUpdater sparkle, string downloadFileName)
        {
            MessageBox.Show(downloadFileName, "MySafe", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void Show() { }
        public void Close() { }
        public void OnDownloadProgressChanged(long bytesReceived, long totalBytes) { }
    }

    private class UpdateAvailablePrompt(AppCastItem update, bool isUpdateAlreadyDownloaded) : IUpdateAvailable
    {
        public event EventHandler<UpdateAvailableResult>? UserResponded;

        public void Show()
        {
            // A download that has finished is installed without asking again.
            if (isUpdateAlreadyDownloaded)
            {
                UserResponded?.Invoke(this, UpdateAvailableResult.InstallUpdate);
                return;
            }

            var currentVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "";
            var text = App.AppHost!.Services.GetRequiredService<ILocalizationFactory>()
                .GetUpdateAvailableDescription(update.Title, update.Version, currentVersion);
            var answer = MessageBox.Show(text, "MySafe", MessageBoxButton.YesNo, MessageBoxImage.Information);
            UserResponded?.Invoke(this, answer == MessageBoxResult.Yes
                ? UpdateAvailableResult.InstallUpdate
                : UpdateAvailableResult.RemindMeLater);
        }
    }
}
