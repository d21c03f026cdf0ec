// Stand-in for NetSparkleUpdater's SparkleUpdater (package not served). It reads a Sparkle appcast (RSS whose
// <item>s carry <enclosure url= sparkle:version= length=>) from the URL it is given, compares the newest item's
// version with the running program's, and drives the IUIFactory's windows as the real flow does: checking,
// update available, download with progress, DownloadFinished, then starts the installer and shuts the app down.
// It does not check signatures on the download.
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater;

public delegate void DownloadEvent(AppCastItem item, string path);

public class SparkleUpdater : IDisposable
{
    private static readonly XNamespace SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";
    private static readonly HttpClient _httpClient = new();

    private readonly string? _appcastUrl;
    private List<AppCastItem> _updates = new();
    private string? _downloadedPath;

    /// <summary>
    /// The UI calls run on the caller's thread; start checks from the UI thread.
    /// </summary>
    public SparkleUpdater(string? appcastUrl, IUIFactory uiFactory)
    {
        _appcastUrl = appcastUrl;
        UIFactory = uiFactory;
        UIFactory.Init(this);
    }

    public IUIFactory UIFactory { get; }

    /// <summary>
    /// Raised when the newest update has been saved to a temporary file (the path).
    /// </summary>
    public event DownloadEvent? DownloadFinished;

    /// <summary>
    /// Checks the appcast, showing the checking window while it is read, and offers the newer versions.
    /// </summary>
    public async Task CheckForUpdatesAtUserRequest()
    {
        var checking = UIFactory.ShowCheckingForUpdates(this);
        checking.Show();

        List<AppCastItem> items;
        try
        {
            items = ParseAppCast(await _httpClient.GetStringAsync(_appcastUrl));
        }
        catch (Exception)
        {
            checking.Close();
            UIFactory.ShowCannotDownloadAppcast(this, _appcastUrl!);
            return;
        }
        checking.Close();

        var current = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
        _updates = items
            .Where(item => Version.Parse(item.Version) > current)
            .OrderByDescending(item => Version.Parse(item.Version))
            .ToList();

        if (_updates.Count == 0)
        {
            UIFactory.ShowVersionIsUpToDate(this);
        }
        else if (File.Exists(SkippedVersionPath) && File.ReadAllText(SkippedVersionPath) == _updates[0].Version)
        {
            UIFactory.ShowVersionIsSkippedByUserRequest(this);
        }
        else
        {
            ShowUpdateNeededUI(false);
        }
    }

    /// <summary>
    /// Offers the updates found by the last check. Installing downloads the newest one first unless
    /// it is already downloaded.
    /// </summary>
    public void ShowUpdateNeededUI(bool isUpdateAlreadyDownloaded)
    {
        var window = UIFactory.CreateUpdateAvailableWindow(this, _updates, isUpdateAlreadyDownloaded);
        window.UserResponded += OnUserResponded;
        window.Show();
    }

    private async void OnUserResponded(object? sender, UpdateAvailableResult result)
    {
        var newest = _updates[0];
        switch (result)
        {
            case UpdateAvailableResult.InstallUpdate:
                if (_downloadedPath != null)
                {
                    InstallUpdate(_downloadedPath);
                }
                else
                {
                    await DownloadUpdate(newest);
                }
                break;
            case UpdateAvailableResult.SkipUpdate:
                Directory.CreateDirectory(Path.GetDirectoryName(SkippedVersionPath)!);
                File.WriteAllText(SkippedVersionPath, newest.Version);
                break;
        }
    }

    private async Task DownloadUpdate(AppCastItem item)
    {
        var progress = UIFactory.CreateProgressWindow(this, item);
        progress.Show();

        string path;
        try
        {
            path = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(item.DownloadLink).LocalPath));
            using var response = await _httpClient.GetAsync(item.DownloadLink, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            var total = response.Content.Headers.ContentLength ?? item.DownloadSize;

            await using var source = await response.Content.ReadAsStreamAsync();
            await using var target = File.Create(path);
            var buffer = new byte[81920];
            long received = 0;
            int read;
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read));
                received += read;
                progress.OnDownloadProgressChanged(received, total);
            }
        }
        catch (Exception e)
        {
            progress.Close();
            UIFactory.ShowDownloadErrorMessage(this, e.Message, _appcastUrl!);
            return;
        }

        progress.Close();
        _downloadedPath = path;
        DownloadFinished?.Invoke(item, path);
    }

    /// <summary>
    /// Starts the downloaded installer (.exe or .msi) and shuts the application down so it can be replaced.
    /// </summary>
    private void InstallUpdate(string path)
    {
        var extension = Path.GetExtension(path).ToLowerInvariant();
        if (extension != ".exe" && extension != ".msi")
        {
            UIFactory.ShowUnknownInstallerFormatMessage(this, Path.GetFileName(path));
            return;
        }

        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        Application.Current?.Shutdown();
    }

    /// <summary>
    /// Items without a readable version or download link are left out.
    /// </summary>
    private static List<AppCastItem> ParseAppCast(string xml)
    {
        var items = new List<AppCastItem>();
        foreach (var item in XDocument.Parse(xml).Descendants("item"))
        {
            var enclosure = item.Element("enclosure");
            var version = (string?)enclosure?.Attribute(SparkleNamespace + "version");
            var url = (string?)enclosure?.Attribute("url");
            if (url == null || !Version.TryParse(version, out _))
            {
                continue;
            }

            items.Add(new AppCastItem
            {
                Title = (string?)item.Element("title") ?? "",
                Description = (string?)item.Element("description") ?? "",
                Version = version!,
                DownloadLink = url,
                DownloadSize = long.TryParse((string?)enclosure!.Attribute("length"), out var length) ? length : 0,
            });
        }
        return items;
    }

    /// <summary>
    /// The version the user chose to skip, kept per program under the local app-data folder.
    /// </summary>
    private static string SkippedVersionPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        Assembly.GetEntryAssembly()?.GetName().Name ?? "NetSparkle",
        "skipped-version.txt");

    public void Dispose()
    {
        UIFactory.Shutdown(this);
    }
}
