/*
 * Exercises cloud backup end to end. The secure-folder and backup services run over a Google Drive
 * plugin rooted in a per-test temp folder, and a recording HTTP handler plays the backend. Start
 * builds the services the way the app does, and each test can call it again to play a restart or a
 * new computer; faked providers hand out whatever plugin the _plugin field holds. Tests turn
 * backup on, import files, and compare the local archives and manifest byte for byte with the
 * remote copies fetched by name. They share the manifest, so they run in the "Manifest"
 * collection. Dispose removes the temp folder and this user's app-data folder.
 */
using System.Net;
using System.Security.Cryptography;
using BrariZo.Factories;
using BrariZo.Models;
using BrariZo.Models.ResponseModels;
using BrariZo.Providers;
using BrariZo.Services;
using BrariZo.Utils;
using CloudStoragePlugin.GoogleDrive;
using Domain.Models;
using L8P8Data;
using L8P8Data.Repositories;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static MySafe.Tests.Fakes;

namespace MySafe.Tests;

/// <summary>
/// Cloud backup through 006's BackupService and SecureFolderService, with the plugin wrapped in
/// CloudStoragePluginProxy as the app's provider does, over the Google Drive stand-in in a temp folder.
/// </summary>
[Collection("Manifest")]
public class BackupTests : IDisposable
{
    /// <summary>The backend: answers every call with a storage consumption and records it.</summary>
    private sealed class Backend(List<HttpRequestMessage> requests) : HttpMessageHandler
    {
        /// <summary>
        /// Gives the same reply to every request: size 0 against a capacity of 1,048,576 bytes (1
        /// MiB), so storage checks never block an import. Recording the requests lets tests look
        /// for the DELETE call.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            requests.Add(request);
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{\"size\":0,\"capacity\":1048576}") });
        }
    }

    /// <summary>The app's UI thread: runs what is posted to it at once and keeps what that throws.</summary>
    private sealed class UiContext : SynchronizationContext
    {
        public readonly List<Exception> Thrown = new();

        /// <summary>
        /// Runs posted work inline and stores what it throws, instead of letting an exception from
        /// a posted continuation escape. Send is left as the base class has it.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object? state)
        {
            try
            {
                callback(state);
            }
            catch (Exception e)
            {
                Thrown.Add(e);
            }
        }
    }

    /// <summary>
    /// A new xUnit instance is made per test, so each test gets its own folder and user id.
    /// </summary>
    private readonly string _temp = Directory.CreateTempSubdirectory("mysafe-backup-").FullName;
    private readonly Guid _userId = Guid.NewGuid();
    /// <summary>
    /// The secure-folder key: the fake phone hands it out as Base64, and the tests pass it straight
    /// to the manifest and archive calls.
    /// </summary>
    private readonly byte[] _key = RandomNumberGenerator.GetBytes(32);
    private readonly List<HttpRequestMessage> _requests = new();
    /// <summary>
    /// Stays null until the fake provider's InitializePlugin runs. After a restart it keeps the
    /// previous plugin until initialized again.
    /// </summary>
    private CloudStoragePluginProxy? _plugin;
    private FileService _files = null!;
    private BackupService _backup = null!;
    private SecureFolderService _folder = null!;

    public BackupTests()
    {
        // Set before any plugin is made, so the drive's files land inside the temp folder that
        // Dispose removes.
        Environment.SetEnvironmentVariable("MYSAFE_GOOGLEDRIVE_ROOT", Path.Combine(_temp, "drive"));
        Start();
    }

    public void Dispose()
    {
        Directory.Delete(_temp, true);
        Directory.Delete(Path.Combine(Constants.LOCAL_APP_DATA_PATH, _userId.ToString()), true);
    }

    /// <summary>The app's start: services built, store folder made, backup state taken from the plugin.</summary>
    private void Start()
    {
        // Each pair names a member and what it returns. GetInitializedPlugin reads the field at
        // call time, not when the fake is built.
        var provider = Fake<ICloudStoragePluginProvider>(
            ("InitializePlugin", () => _plugin = new CloudStoragePluginProxy(new GoogleDrive())),
            ("GetInitializedPlugin", () => _plugin));
        var user = Fake<IUserService>(("GetUserId", () => _userId));
        var phone = Fake<IPhoneService>(("GetSecureFolderKey", () =>
            Task.FromResult(new GetSecureFolderKeyResponse { Data = new() { Key = Convert.ToBase64String(_key) } })));
        var services = new ServiceCollection().AddScoped<L8P8DataContext>()
            .AddScoped<IQueuedFileRepository, QueuedFileRepository>()
            .AddScoped<IQueuedFolderRepository, QueuedFolderRepository>().BuildServiceProvider();
        _files = new FileService(provider, user, Fake<ILocalizationFactory>());
        // The services expect the store folder to exist, as it would after the app starts.
        Directory.CreateDirectory(_files.GetStorePath());
        _backup = new BackupService(new HttpClient(new Backend(_requests)) { BaseAddress = new Uri("http://localhost/") },
            _files, provider, new FakeLogger());
        _folder = new SecureFolderService(phone, new CompressionService(), _backup, _files, Fake<INotificationService>(), user,
            Fake<IFileWatcherStore>(), Fake<IWindowsNotificationService>(), new FakeLogger(), services, null!, null!,
            Fake<ILocalizationFactory>());
        // Backup state is read here, so a restart with no chosen store reports backup off.
        _backup.InitializeBackupStatus();
    }

    /// <summary>The new-backup setup: sign in, make this device's store, turn backup on.</summary>
    private async Task TurnOnBackup()
    {
        // The empty string is accepted as the sign-in code. The store name joins the user id with
        // this device's name.
        await _plugin!.Authenticate("");
        await _plugin.InitializeStore($"MySafe-{_userId}", "DEVICE-A");
        await _folder.EnableBackup();
    }

    /// <summary>An import: archive the file, upload it while backup is on, add it to the manifest.</summary>
    private async Task<SecureFolderItem> Import(SecureFolderManifest manifest, string text, Guid? folder = null)
    {
        var path = Path.Combine(_temp, Guid.NewGuid() + ".txt");
        File.WriteAllText(path, text);
        // Fetches consumption first, so the import goes through the backend (recorded) before
        // archiving.
        await _folder.GetStorageConsumptionAsync();
        var item = await _folder.ArchiveFile(new ItemInfo { Name = "a.txt", Path = path, TargetFolderId = folder },
            new SecureFolderTests.Progress(), _key);
        // Uploads only while backup is on. The manifest is written after the item is added, so it
        // always lists the new file.
        if (_backup.GetBackupStatus()) await _backup.UploadFile(item, null);
        manifest.Items.Add(item);
        await _folder.WriteManifestAsync(manifest, _key);
        return item;
    }

    private byte[] Remote(string name)
    {
        var path = Path.Combine(_temp, "remote");
        // Disposes the returned handle before reading, so the downloaded file is released.
        _plugin!.DownloadFileByName(name, path, out _).Dispose();
        return File.ReadAllBytes(path);
    }

    [Fact]
    public async Task EnableBackup_UploadsManifest_ThenImportedFile()
    {
        var manifest = await _folder.ReadManifest(_key, new SecureFolderManifest());
        Assert.False(_backup.GetBackupStatus());

        await TurnOnBackup();
        Assert.True(_backup.GetBackupStatus());
        // Turning backup on must already have uploaded the current manifest.
        Assert.Equal(File.ReadAllBytes(_folder.GetManifestURL()), Remote("manifest.archive"));

        var item = await Import(manifest, "hello");
        Assert.Equal(item.RemoteId, await _plugin!.GetRemoteIdByName(item.GetFileName()));
        Assert.Equal(File.ReadAllBytes(_files.GetArchivedItemUrl(item)), Remote(item.GetFileName()));
        Assert.Equal(File.ReadAllBytes(_folder.GetManifestURL()), Remote("manifest.archive"));
        Assert.Equal(manifest.RemoteId, await _plugin.GetRemoteIdByName("manifest.archive"));

        // A stale remote id is looked up again and the manifest still reaches the backup.
        manifest.RemoteId = "stale";
        // Writing the manifest with a bad id must still replace the remote copy, not fail.
        await Import(manifest, "again");
        Assert.Equal(File.ReadAllBytes(_folder.GetManifestURL()), Remote("manifest.archive"));

        var progress = new List<long>();
        await _plugin.UpdateFile(_files.GetArchivedItemUrl(item), item.RemoteId!, progress.Add);
        // The last progress report equals the archive's full length in bytes.
        Assert.Equal(new FileInfo(_files.GetArchivedItemUrl(item)).Length, progress.Last());
    }

    [Fact]
    public async Task UnArchiveFile_RestoresDeletedArchive_ById_AndByNameWithoutId()
    {
        var manifest = await _folder.ReadManifest(_key, new SecureFolderManifest());
        await TurnOnBackup();
        var item = await Import(manifest, "hello");
        var remoteId = item.RemoteId;
        var output = Directory.CreateDirectory(Path.Combine(_temp, "out")).FullName;

        // With the local archive gone, the file is restored from backup by its remote id.
        File.Delete(_files.GetArchivedItemUrl(item));
        Assert.Equal("hello", File.ReadAllText(await _folder.UnArchiveFile(item, _key, output)));

        File.Delete(_files.GetArchivedItemUrl(item));
        item.RemoteId = null;
        // Without a remote id the copy is found by file name, and the found id is written back
        // onto the item.
        Assert.Equal("hello", File.ReadAllText(await _folder.UnArchiveFile(item, _key, output)));
        Assert.Equal(remoteId, item.RemoteId);

        // With the backup copy gone too, the failed restore reaches the caller.
        await _plugin!.DeleteItem(remoteId!);
        File.Delete(_files.GetArchivedItemUrl(item));
        // Local and remote copies are both gone, so restoring throws FileRestoreException.
        await Assert.ThrowsAsync<Domain.Exceptions.FileRestoreException>(() => _folder.UnArchiveFile(item, _key, output));
    }

    [Fact]
    public async Task EnableAndRestoreBackup_OnNewComputer_RebuildsManifestFromStore()
    {
        var manifest = await _folder.ReadManifest(_key, new SecureFolderManifest());
        await TurnOnBackup();
        var item = await Import(manifest, "hello");
        // Plays a new computer: signed out, local app data deleted, then the app starts again with
        // backup off.
        _plugin!.Logout();
        Directory.Delete(_files.GetAppDataPath(), true);

        Start();
        Assert.False(_backup.GetBackupStatus());
        await _plugin.Authenticate("");
        // Chooses DEVICE-A among the stores with this user's prefix before restoring from it.
        _plugin.SetStore((await _plugin.GetStores($"MySafe-{_userId}")).Single(s => s.Name == "DEVICE-A").Id!);
        // Rebuilds the manifest from the store's copy, with the original item's id, CRC and remote
        // id, and turns backup back on.
        var restored = await _folder.EnableAndRestoreBackup();

        Assert.True(_backup.GetBackupStatus());
        var restoredItem = Assert.Single(restored.Items);
        Assert.Equal((item.Id, item.CRC, item.RemoteId), (restoredItem.Id, restoredItem.CRC, restoredItem.RemoteId));
        Assert.Equal(await _plugin.GetRemoteIdByName("manifest.archive"), restored.RemoteId);
    }

    [Fact]
    public async Task CheckManifest_ClearsGhostFiles_LocallyAndInTheStore()
    {
        var manifest = await _folder.ReadManifest(_key, new SecureFolderManifest());
        await TurnOnBackup();
        var kept = await Import(manifest, "kept");
        // A random folder id that no manifest folder has makes this item a ghost.
        var ghost = await Import(manifest, "ghost", Guid.NewGuid());
        var stray = Path.Combine(_temp, Guid.NewGuid() + ".archive");
        var settings = Path.Combine(_temp, "user_settings.json");
        File.WriteAllText(stray, "x");
        File.WriteAllText(settings, "{}");
        // A stray archive and the settings file are uploaded directly. CheckManifest must remove
        // the first and keep the second.
        await _plugin!.UploadFile(stray);
        await _plugin.UploadFile(settings);

        // Only the ghost is reported. The stray archive is not in the manifest, so it is not an
        // item.
        Assert.Equal(ghost.Id, Assert.Single(await _folder.CheckManifest()).Id);

        Assert.Equal(kept, Assert.Single(manifest.Items));
        Assert.False(File.Exists(_files.GetArchivedItemUrl(ghost)));
        var names = new List<string>();
        await foreach (var file in _plugin.GetFileListing()) names.Add(file.Name!);
        // Both sides are sorted, so the order of the remote listing doesn't matter.
        Assert.Equal(new[] { "manifest.archive", "user_settings.json", kept.GetFileName() }.Order(), names.Order());
    }

    [Fact]
    public async Task DisableBackup_DeletesStore_AndLoginHintOnlyWithTheLastStore()
    {
        await _folder.ReadManifest(_key, new SecureFolderManifest());
        await _plugin!.Authenticate("");
        // A second store, DEVICE-B, is made first. TurnOnBackup then makes and selects DEVICE-A.
        await _plugin.InitializeStore($"MySafe-{_userId}", "DEVICE-B");
        await TurnOnBackup();
        var email = (await _plugin.GetUserInfo()).Email!;

        // Turning backup off deletes only the current store. Because another store is left, no
        // DELETE goes to the backend.
        await _folder.DisableBackup();
        Assert.False(_backup.GetBackupStatus());
        var left = Assert.Single(await _plugin.GetStores(""));
        Assert.Equal("DEVICE-B", left.Name);
        Assert.DoesNotContain(_requests, r => r.Method == HttpMethod.Delete);

        _plugin.SetStore(left.Id!);
        // Deleting the last store also sends exactly one DELETE, which carries the account's email
        // escaped in the query.
        await _backup.DeleteBackup();
        Assert.Empty(await _plugin.GetStores(""));
        var delete = Assert.Single(_requests, r => r.Method == HttpMethod.Delete);
        Assert.Equal("/api/backup/recovery/cloud-storage?email=" + Uri.EscapeDataString(email), delete.RequestUri!.PathAndQuery);

        // After a restart with no store left, backup stays off.
        Start();
        Assert.False(_backup.GetBackupStatus());

        // "Delete all backups" from the background-process tools while signed out: the failure stays off the UI thread.
        _plugin.Logout();
        var ui = new UiContext();
        var previous = SynchronizationContext.Current;
        // Swaps in the fake UI context for the call only, then puts the previous context back.
        SynchronizationContext.SetSynchronizationContext(ui);
        _backup.DeleteAllBackups();
        SynchronizationContext.SetSynchronizationContext(previous);
        // Nothing that failed while signed out was thrown on the UI context.
        Assert.Empty(ui.Thrown);
    }
}
