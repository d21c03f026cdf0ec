/*
 * Tests the secure-folder jobs of SecureFolderService against real services: a SQLite upload
 * queue, the file store, compression and a backend HttpClient answered by BackendDouble. The
 * constructor builds the container, creates the service, loads storage consumption once and
 * creates the store folder before any test runs. Files are archived encrypted with a fixed key,
 * then read back, tampered with, deleted or edited through a fake file watcher. Manifests are
 * written and read with that key. The "Manifest" collection keeps these tests from running beside
 * others in that collection.
 */
using System.Net;
using System.Text;
using BrariZo.Exceptions;
using BrariZo.Factories;
using BrariZo.Handlers;
using BrariZo.Models;
using BrariZo.Models.ResponseModels;
using BrariZo.Providers;
using BrariZo.Services;
using Domain.Models;
using L8P8Data;
using L8P8Data.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static MySafe.Tests.Fakes;

namespace MySafe.Tests;

/// <summary>
/// The secure-folder jobs through SecureFolderService as the app joins it, with backup off and the
/// phone's key passed in directly.
/// </summary>
[Collection("Manifest")]
public class SecureFolderTests : IDisposable
{
    /// <summary>
    /// Each test instance has its own temporary folder for queue.db and the source trees.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("securefolder").FullName;
    /// <summary>
    /// A fixed 32-byte key (bytes 1 to 32); its complement serves as the wrong key later.
    /// </summary>
    private readonly byte[] _key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
    private readonly ServiceProvider _services;
    private readonly SecureFolderService _service;

    public SecureFolderTests()
    {
        _services = BuildServices(Path.Combine(_dir, "queue.db"));
        _service = NewService(_services);
        // The backend double answers the size query with Size 0 and Capacity 1,000,000, so the
        // quota tests rely on this first load.
        _service.GetStorageConsumptionAsync().Wait();
        // The store folder must exist before the quota test lists its files.
        Directory.CreateDirectory(_services.GetRequiredService<IFileService>().GetStorePath());
    }

    /// <summary>
    /// Disposing the provider also disposes its singletons, including the database context.
    /// </summary>
    public void Dispose() => _services.Dispose();

    [Fact]
    public async Task ArchiveFile_EncryptsIntoStore_AndUnArchiveFile_GivesTheSameBytesBack()
    {
        // 2000 repeats of "secret text " make 24,000 bytes of plain text.
        var content = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("secret text ", 2000)));
        var source = WriteSource("notes.txt", content);

        var item = await _service.ArchiveFile(Item(source), new Progress(), _key);

        var archive = _services.GetRequiredService<IFileService>().GetArchivedItemUrl(item);
        Assert.Equal("notes.txt", item.Name);
        // Size records the archive on disk, not the source file.
        Assert.Equal(new FileInfo(archive).Length, item.Size);
        Assert.NotNull(item.CRC);
        // The plain text never appears in the archive.
        Assert.DoesNotContain("secret text", Encoding.UTF8.GetString(File.ReadAllBytes(archive)));
        Assert.False(_service.HasAnyQueuedItem());

        var exported = await _service.UnArchiveFile(item, _key, Directory.CreateTempSubdirectory().FullName);
        Assert.Equal(content, File.ReadAllBytes(exported));
    }

    [Fact]
    public async Task UnArchiveFile_DetectsATamperedArchive()
    {
        var item = await _service.ArchiveFile(Item(WriteSource("a.bin", new byte[5000])), new Progress(), _key);
        var archive = _services.GetRequiredService<IFileService>().GetArchivedItemUrl(item);
        var bytes = File.ReadAllBytes(archive);
        // Flipping one byte inside the archive must fail the integrity check when it is read back.
        bytes[10] ^= 0xFF;
        File.WriteAllBytes(archive, bytes);

        await Assert.ThrowsAsync<BrokenFileException>(() => _service.UnArchiveFile(item, _key, _dir));
    }

    [Fact]
    public async Task ArchiveFile_OverTheQuota_RemovesTheArchive()
    {
        // One byte over the capacity the backend reports.
        var source = WriteSource("big.bin", RandomBytes(Capacity + 1));
        var store = _services.GetRequiredService<IFileService>().GetStorePath();
        var stored = Directory.GetFiles(store);

        await Assert.ThrowsAsync<Domain.Exceptions.StorageOutOfSpaceException>(() => _service.ArchiveFile(Item(source), new Progress(), _key));
        // A failed archive leaves the store exactly as it was.
        Assert.Equal(stored, Directory.GetFiles(store));
    }

    [Fact]
    public async Task FolderTree_IsQueuedInTheDatabase_ThenArchived()
    {
        var tree = Directory.CreateDirectory(Path.Combine(_dir, "tree"));
        File.WriteAllText(Path.Combine(tree.FullName, "top.txt"), "top");
        File.WriteAllText(Path.Combine(tree.CreateSubdirectory("sub").FullName, "deep.txt"), "deep");

        // The length is the bytes of all files: "top" (3) + "deep" (4) = 7.
        var (folders, files, length) = await _service.GenerateUploadQueue(Item(tree.FullName), _key, Guid.NewGuid(), null);

        Assert.Equal(2, folders.Count);
        Assert.Equal(7, length);
        // The queue survives a restart: a new service over the same database sees it.
        using (var restarted = BuildServices(Path.Combine(_dir, "queue.db")))
        {
            var other = NewService(restarted);
            Assert.True(other.HasAnyQueuedItem());
            // The queue holds both folders and both files.
            Assert.Equal(new[] { "deep.txt", "sub", "top.txt", "tree" }, other.GetQueuedItems().Select(i => i.Name).OrderBy(n => n));
        }

        // Folders are archived first, so each file can carry its folder's id.
        var folderItems = _service.ArchiveFolders(folders);
        var root = folderItems.Single(f => f.Name == "tree");
        var sub = folderItems.Single(f => f.Name == "sub");
        var fileItems = new List<SecureFolderItem>();
        await foreach (var item in _service.ArchiveFiles(files, new Progress(), _key))
            fileItems.Add(item);

        Assert.Equal(sub.Id, fileItems.Single(f => f.Name == "deep.txt").RootFolderId);
        Assert.Equal(root.Id, fileItems.Single(f => f.Name == "top.txt").RootFolderId);
        Assert.Equal(root.Id, sub.RootFolderId);
        // Archiving every queued file and folder empties the queue.
        Assert.False(_service.HasAnyQueuedItem());
    }

    [Fact]
    public async Task TwoFolderImportsStartedTogether_BothLand()
    {
        async Task<List<SecureFolderItem>> Import(string name)
        {
            var folder = Directory.CreateDirectory(Path.Combine(_dir, name));
            for (var i = 0; i < 20; i++) File.WriteAllText(Path.Combine(folder.FullName, $"{i}.txt"), name);
            var (folders, files, _) = await _service.GenerateUploadQueue(Item(folder.FullName), _key, Guid.NewGuid(), null);
            var items = _service.ArchiveFolders(folders);
            // The two imports run on the same service and the same database context.
            await foreach (var item in _service.ArchiveFiles(files, new Progress(), _key, true))
                items.Add(item);
            return items;
        }

        // Task.Run starts both imports at once.
        var imports = await Task.WhenAll(Task.Run(() => Import("first")), Task.Run(() => Import("second")));

        // Each import yields one folder item plus 20 file items.
        Assert.All(imports, items => Assert.Equal(21, items.Count));
        Assert.All(imports.SelectMany(i => i).Where(i => !i.IsFolder), i => Assert.True(File.Exists(_services.GetRequiredService<IFileService>().GetArchivedItemUrl(i))));
        Assert.False(_service.HasAnyQueuedItem());
    }

    [Fact]
    public async Task ClearQueuedItems_LeavesNothingQueuedForANewContext()
    {
        // Queues an empty folder, which leaves one folder entry in the database.
        await _service.GenerateUploadQueue(Item(Directory.CreateDirectory(Path.Combine(_dir, "queued")).FullName), _key, Guid.NewGuid(), null);

        _service.ClearQueuedItems();

        using var restarted = BuildServices(Path.Combine(_dir, "queue.db"));
        // A new container over the same file shows the clear reached the database itself, not just
        // memory.
        Assert.False(NewService(restarted).HasAnyQueuedItem());
    }

    [Fact]
    public async Task EditSavedWithBackupOff_KeepsTheManifestOnDiskInStepWithTheArchive()
    {
        var item = await _service.ArchiveFile(Item(WriteSource("edit.txt", "first"u8.ToArray())), new Progress(), _key);
        await _service.WriteManifestAsync(new SecureFolderManifest { Items = { item } }, _key);
        // The watcher double records the handler that the service subscribes, so the test can
        // raise a change itself.
        var watcher = Fake<IFileWatcherStore>();
        // The phone double hands over the same key, base64-encoded.
        var phone = Fake<IPhoneService>(("GetSecureFolderKey", () => Task.FromResult(new GetSecureFolderKeyResponse { Data = new() { Key = Convert.ToBase64String(_key) } })));
        var editing = NewService(_services, phone, watcher);
        await editing.GetStorageConsumptionAsync();
        // Reading the manifest is what makes this service hook the watcher's FileChanged event.
        await editing.ReadManifest(_key, new SecureFolderManifest());

        var edited = WriteSource("edit.txt", "second, longer"u8.ToArray());
        var archive = _services.GetRequiredService<IFileService>().GetArchivedItemUrl(item);
        // The recorded subscription argument is the handler, called as the watcher would call it
        // after an edit: source path, archive path, false.
        await ((Func<string, string, bool, Task>)LastArgs(watcher, "add_FileChanged")![0]!)(edited, archive, false);

        // A new service reads the manifest from disk, which shows the edit was saved there.
        var restarted = NewService(_services);
        var saved = (await restarted.ReadManifest(_key, new SecureFolderManifest())).Items.Single();
        Assert.Equal(new FileInfo(archive).Length, saved.Size);
        Assert.Equal("second, longer", File.ReadAllText(await restarted.UnArchiveFile(saved, _key, Directory.CreateTempSubdirectory().FullName)));

        // An edit that outgrows the remaining capacity leaves the stored archive as it was.
        await ((Func<string, string, bool, Task>)LastArgs(watcher, "add_FileChanged")![0]!)(WriteSource("edit.txt", RandomBytes(Capacity)), archive, false);
        // The edit needed Capacity bytes while the stored archive already uses some, so the
        // archive keeps its old size.
        Assert.Equal(saved.Size, new FileInfo(archive).Length);
    }

    [Fact]
    public async Task DeleteFile_RemovesArchiveAndManifestEntry()
    {
        var item = await _service.ArchiveFile(Item(WriteSource("x.txt", new byte[10])), new Progress(), _key);
        var manifest = new SecureFolderManifest { Items = { item } };
        await _service.WriteManifestAsync(manifest, _key);

        // DeleteFile removes the item from the manifest object passed to WriteManifestAsync, as
        // the next assertion shows.
        _service.DeleteFile(item);

        Assert.False(File.Exists(_services.GetRequiredService<IFileService>().GetArchivedItemUrl(item)));
        Assert.Empty(manifest.Items);
    }

    [Fact]
    public async Task Manifest_RoundTripsWithTheKey_AndAWrongKeyFails()
    {
        // A manifest entry with no archive behind it; the round trip needs only the entry.
        var item = new SecureFolderItem { Id = Guid.NewGuid(), Name = "doc.pdf", Size = 42, CRC = 7 };
        await _service.WriteManifestAsync(new SecureFolderManifest { Items = { item } }, _key);

        var read = await NewService(_services).ReadManifest(_key, new SecureFolderManifest());
        Assert.Equal("doc.pdf", read.Items.Single().Name);
        Assert.Equal(item.Id, read.Items.Single().Id);

        // A real archive in the store makes an unreadable manifest a broken vault.
        await _service.ArchiveFile(Item(WriteSource("y.txt", new byte[10])), new Progress(), _key);
        // Each byte inverted gives a key that differs from _key in every byte.
        var wrongKey = _key.Select(b => (byte)~b).ToArray();
        await Assert.ThrowsAsync<BrokenFileException>(() => NewService(_services).ReadManifest(wrongKey, new SecureFolderManifest()));

        // With an empty store, the unreadable manifest is just replaced by the empty default.
        _service.ClearStore();
        Assert.Empty((await NewService(_services).ReadManifest(_key, new SecureFolderManifest())).Items);
    }

    /// <summary>
    /// The quota that BackendDouble reports and the size the quota tests overshoot.
    /// </summary>
    private const long Capacity = 1_000_000;
    /// <summary>
    /// Static, so every container in the run gets the same user.
    /// </summary>
    private static readonly Guid UserId = Guid.NewGuid();

    /// <summary>
    /// IsFolder follows the path on disk, so the same helper serves both files and trees.
    /// </summary>
    private static ItemInfo Item(string path) =>
        new() { Name = Path.GetFileName(path), Path = path, IsFolder = Directory.Exists(path) };

    private string WriteSource(string name, byte[] content)
    {
        // Each source gets its own folder, so repeated names such as edit.txt never overwrite one
        // another.
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        File.WriteAllBytes(path, content);
        return path;
    }

    private static byte[] RandomBytes(long length)
    {
        // Random bytes hardly compress, so the archive stays about as large as the source.
        var bytes = new byte[length];
        Random.Shared.NextBytes(bytes);
        return bytes;
    }

    /// <summary>With no phone unless one is given: these tests hand the key in.</summary>
    private static SecureFolderService NewService(IServiceProvider s, IPhoneService phone = null!, IFileWatcherStore watcher = null!) =>
        new(phone, s.GetRequiredService<ICompressionService>(), s.GetRequiredService<IBackupService>(),
            s.GetRequiredService<IFileService>(), s.GetRequiredService<INotificationService>(), s.GetRequiredService<IUserService>(),
            watcher ?? s.GetRequiredService<IFileWatcherStore>(), s.GetRequiredService<IWindowsNotificationService>(), s.GetRequiredService<ILogger>(),
            s, s.GetRequiredService<ICredentialService>(), s.GetRequiredService<IMessageRequestFactory>(), s.GetRequiredService<ILocalizationFactory>());

    /// <summary>
    /// 006's services as the app registers them; the WPF app's own collaborators are doubles.
    /// </summary>
    private static ServiceProvider BuildServices(string databasePath)
    {
        var services = new ServiceCollection();
        // Every backend request goes to BackendDouble instead of the network.
        services.AddSingleton(new HttpClient(new BackendDouble()) { BaseAddress = new Uri("http://backend.test") });
        // The context is a singleton, so both queue repositories share one connection to the file.
        services.AddDbContext<L8P8DataContext>(o => o.UseSqlite($"Data Source={databasePath}"), ServiceLifetime.Singleton);
        services.AddSingleton<IQueuedFileRepository, QueuedFileRepository>();
        services.AddSingleton<IQueuedFolderRepository, QueuedFolderRepository>();
        services.AddSingleton<ICompressionService, CompressionService>();
        services.AddSingleton<ICredentialService, CredentialService>();
        services.AddSingleton<IUserService, UserService>();
        services.AddSingleton<IFileService, FileService>();
        services.AddSingleton<IBackupService, BackupService>();
        services.AddSingleton<INotificationService, NotificationService>();
        services.AddSingleton<ILocalizationFactory, LocalizationFactory>();
        services.AddSingleton<IMessageRequestFactory, MessageRequestFactory>();
        services.AddSingleton<ILogger, FakeLogger>();
        // Every translation lookup answers "text".
        services.AddSingleton(Fake<ILocalizationService>(("GetTranslation", () => "text")));
        services.AddSingleton(Fake<IFileWatcherStore>());
        services.AddSingleton(Fake<IWindowsNotificationService>());
        services.AddSingleton(Fake<ICloudStoragePluginProvider>());
        var provider = services.BuildServiceProvider();
        // Created first, as at the app's start: it sets the shared client's timeout.
        provider.GetRequiredService<IBackupService>();
        // Loads the user id from the backend before any service asks for it.
        provider.GetRequiredService<IUserService>().InitializeUser().Wait();
        return provider;
    }

    /// <summary>The backend's user id and quota for these tests.</summary>
    private class BackendDouble : HttpMessageHandler
    {
        /// <summary>
        /// Requests are routed by path; any other path gets a JSON null body.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(request.RequestUri!.AbsolutePath switch
                {
                    "/api/account/userId" => $"\"{UserId}\"",
                    "/api/backup/size" => $"{{\"Size\":0,\"Capacity\":{Capacity}}}",
                    _ => "null"
                }, Encoding.UTF8, "application/json")
            });
    }

    internal class Progress : IProgressHandler
    {
        /// <summary>
        /// Starts at the enum's default value until SetProgressState or Cancel changes it.
        /// </summary>
        private ProgressState _state;
        public void ProgressChanged(long totalBytesAddedLength) { }
        public void SetProgressState(ProgressState progressState) => _state = progressState;
        public ProgressState GetProgressState() => _state;
        /// <summary>
        /// Cancel only records Canceled; the service reads it back through GetProgressState.
        /// </summary>
        public void Cancel() => _state = ProgressState.Canceled;
    }
}
