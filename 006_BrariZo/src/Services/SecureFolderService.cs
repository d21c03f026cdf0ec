/*
 * Keeps user files as compressed, encrypted archives in a local store, tracks them in a manifest,
 * and can mirror both to a cloud backup. Uploads go through queue records: GenerateUploadQueue
 * walks a folder tree into folder and file queues, ArchiveFiles encrypts each file into the store
 * while checking capacity and recording a CRC, and ArchiveFolders turns the folder queue into
 * manifest-style items. The shared _manifest is written as JSON, then compressed and encrypted to
 * manifest.archive by SaveManifest and pushed to the backup by WriteManifestAsync. ReadManifest
 * goes the other way, restoring from backup or falling back to a default manifest when the local
 * copy is missing or unreadable. Files opened through OpenFile are watched, and OnFileChanged
 * re-encrypts edits and adjusts the shared _storageConsumption counter.
 */
#region

using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CloudStoragePlugin;
using Domain.Exceptions;
using Domain.Models;
using BrariZo.Exceptions;
using L8P8Data.Models;
using L8P8Data.Repositories;
using BrariZo.Crypto;
using BrariZo.Factories;
using BrariZo.Handlers;
using BrariZo.Models;
using BrariZo.Models.ResponseModels;
using BrariZo.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using static CloudStoragePlugin.ICloudStoragePlugin;
using Constants = BrariZo.Utils.Constants;
using SecureFolderItem = BrariZo.Models.SecureFolderItem;

#endregion

namespace BrariZo.Services;

public class SecureFolderService : ISecureFolderService
{
    private readonly IPhoneService _phoneService;
    private readonly ICompressionService _compressionService;
    private readonly IBackupService _backupService;
    private readonly IFileService _fileService;
    private readonly INotificationService _notificationService;
    private readonly IFileWatcherStore _fileWatcherStore;
    private readonly ILogger _logger;
    private readonly IWindowsNotificationService _windowsNotificationService;
    private readonly IServiceProvider _serviceProvider;
    private readonly ICredentialService _credentialService;
    private readonly IUserService _userService;
    private readonly IMessageRequestFactory _messageRequestFactory;
    /// <summary>
    /// Set by CancelTasks and cleared at the start of ArchiveFiles, which checks it before each
    /// file; once set, that loop wipes every queued file record and stops.
    /// </summary>
    private bool _tasksCanceled;
    private readonly ILocalizationFactory _localizationFactory;
    /// <summary>
    /// Raised with (old size, new size) after an edited file is re-encrypted, and with (archive
    /// length, 0) when a partial archive is removed.
    /// </summary>
    public event Action<long, long> FileChanged;

    /// <summary>
    /// Raised by ArchiveFiles with the archived size of each file it completes, before that item is
    /// yielded.
    /// </summary>
    public event Action<long> FileAdded;

    /// <summary>
    /// Whole-object assignments in ReadManifest, SaveManifest and EnableAndRestoreBackup replace
    /// it; volatile makes each new reference visible to the Task.Run workers that read it.
    /// </summary>
    private volatile SecureFolderManifest _manifest = new();


    /// <summary>
    /// Size is the running byte total of local archives and Capacity the limit reported by the
    /// backup service; ArchiveFile and OnFileChanged check Size against Capacity before they keep a
    /// new archive.
    /// </summary>
    private StorageConsumption _storageConsumption = new();

    public SecureFolderService(IPhoneService phoneService, ICompressionService compressionService,
        IBackupService backupService, IFileService fileService,
        INotificationService notificationService, IUserService userService, IFileWatcherStore fileWatcherStore,
        IWindowsNotificationService windowsNotificationService, ILogger logger, IServiceProvider serviceProvider,
        ICredentialService credentialService, IMessageRequestFactory messageRequestFactory, ILocalizationFactory localizationFactory)
    {
        _phoneService = phoneService;
        _compressionService = compressionService;
        _backupService = backupService;
        _fileService = fileService;
        _notificationService = notificationService;
        _userService = userService;
        _fileWatcherStore = fileWatcherStore;
        _windowsNotificationService = windowsNotificationService;
        _logger = logger;
        _serviceProvider = serviceProvider;
        // Edits to files opened through OpenFile arrive here and are re-encrypted back into the
        // store.
        _fileWatcherStore.FileChanged += OnFileChanged;
        _credentialService = credentialService;
        _messageRequestFactory = messageRequestFactory;
        _localizationFactory = localizationFactory;
    }

    public Task SyncWithCloud()
    {
        return Task.Run(() =>
        {
            if (_backupService.GetBackupStatus())
            {
                _manifest.Items.Where(item => !item.IsFolder && item.RemoteId == null).ToList();
            }
        });
    }

    /// <summary>
    /// Sums Size over non-folder items only, so a manifest holding files of 100 and 250 bytes plus
    /// one folder gives 350; an empty manifest gives 0.
    /// </summary>
    public long GetUsedStorageSize()
    {
        return _manifest.Items.Where(item => !item.IsFolder).Aggregate(0L, (acc, item) => acc + item.Size);
    }

    /// <summary>
    /// Refreshes Size from the manifest but keeps the last known Capacity, without calling the
    /// backup service.
    /// </summary>
    public StorageConsumption GetStorageConsumption()
    {
        _storageConsumption.Size = GetUsedStorageSize();
        return _storageConsumption;
    }

    public async Task<StorageConsumption> GetStorageConsumptionAsync()
    {
        // The backup service's object replaces the cached one, and Size is then overwritten, so
        // Capacity comes from the backup while Size always reflects the local manifest.
        _storageConsumption = await _backupService.GetStorageConsumption();
        _storageConsumption.Size = GetUsedStorageSize();
        return _storageConsumption;
    }

    /// <summary>
    /// The closure runs only on success; an exception from the request, from the phone, or from
    /// inside the closure itself is logged and handed to onError, never thrown.
    /// </summary>
    public async Task GetKey(Action<GetSecureFolderKeyResponse> closure, Action<Exception> onError,
        bool withAccessRequest = false)
    {
        try
        {
            var request = _messageRequestFactory.CreateUnlockRequest();
            var phoneResponse = await _phoneService.GetSecureFolderKey(request, withAccessRequest);
            closure(phoneResponse);
        }
        catch (Exception e)
        {
            _logger.Log(e);
            onError(e);
        }
    }
    /// <summary>
    /// Takes a request the caller has already built, and unlike the overload above lets exceptions
    /// propagate.
    /// </summary>
    public async Task GetKey(Action<GetSecureFolderKeyResponse> closure, Models.RequestModels.RequestModel request,
        bool withAccessRequest = false)
    {
            
        var phoneResponse = await _phoneService.GetSecureFolderKey(request, withAccessRequest);
        closure(phoneResponse);
    }

    /// <summary>
    /// Removes the local archive if present, drops the item from the in-memory manifest and deletes
    /// the remote copy by RemoteId when backup is on; the manifest change is kept only in memory
    /// until WriteManifestAsync runs.
    /// </summary>
    public void DeleteFile(SecureFolderItem item)
    {
        var filePath = _fileService.GetArchivedItemUrl(item);

        if (File.Exists(filePath)) File.Delete(filePath);

        _manifest.Items.Remove(item);

        if (_backupService.GetBackupStatus())
        {
            _backupService.DeleteFile(item.RemoteId);
        }
    }

    public string GetManifestURL()
    {
        return Path.Combine(_fileService.GetAppDataPath(), "manifest.archive");
    }

    /// <summary>
    /// SaveManifest writes here first and then moves the result over the path from GetManifestURL.
    /// </summary>
    public string GetTempManifestURL()
    {
        return Path.Combine(Constants.LOCAL_APP_DATA_PATH, "manifest.archive.temp");
    }

    /// <summary>
    /// A queue record is added and saved before archiving, so an interrupted run leaves a record
    /// that ClearPartiallyUploadedFiles can find; the finally removes the record whether archiving
    /// succeeds or fails.
    /// </summary>
    public async Task<SecureFolderItem> ArchiveFile(ItemInfo file, IProgressHandler progress, Byte[] key)
    {
        var queuedFileRepository = GetQueuedFileRepository();
        var id = Guid.NewGuid();
        var queuedItem = await queuedFileRepository.Add(file.Name, file.Path, file.TargetFolderId, id);
        queuedFileRepository.SaveChanges();

        try
        {
            return await ArchiveFile(queuedItem, progress, key);
        }
        catch
        {
            throw;
        }
        finally
        {
            queuedFileRepository.Delete(queuedItem);
            queuedFileRepository.SaveChanges();
        }
    }

    /// <summary>
    /// Runs on a worker thread, and the steps are persisted in order: UploadStarted is saved, the
    /// source is encrypted into the store, IsEncryptedAndCompressed is saved, then size, capacity
    /// and CRC are handled. Every failure after the size is counted subtracts it again and deletes
    /// the archive.
    /// </summary>
    public Task<SecureFolderItem> ArchiveFile(QueuedFile queuedFile, IProgressHandler progress, Byte[] key)
    {
        return Task.Run(() =>
        {
            var queuedFileRepository = GetQueuedFileRepository();

            var item = new SecureFolderItem
                {Id = queuedFile.Id, Name = queuedFile.Name, RootFolderId = queuedFile.ParentId};

            var filePath = _fileService.GetArchivedItemUrl(item);

            // Saved before encryption starts, so a crash mid-encrypt leaves a record that
            // ClearPartiallyUploadedFiles treats as unfinished.
            queuedFile.UploadStarted = true;
            queuedFileRepository.SaveChanges();
            CompressAndEncryptFile(queuedFile.FullName, filePath, progress, key);
            // ClearPartiallyUploadedFiles keeps an archive only when this flag is set and the
            // manifest holds the item.
            queuedFile.IsEncryptedAndCompressed = true;
            
            queuedFileRepository.SaveChanges();
            item.Size = _fileService.GetFileSize(item);
            // With Size 900 and Capacity 1000, a new 150-byte archive gives 1050 > 1000, so the
            // archive is deleted and StorageOutOfSpaceException is thrown before anything is
            // counted.
            if (item.Size + _storageConsumption.Size > _storageConsumption.Capacity)
            {
                File.Delete(filePath);
                throw new StorageOutOfSpaceException();
            }

            _storageConsumption.Size += item.Size;
            // The CRC covers the encrypted archive bytes, not the source file, matching what
            // CheckIfFileIsBroken recomputes later.
            using (var stream = new FileStream(filePath, FileMode.Open))
            {
                var crc32 = new CRC32();
                item.CRC = crc32.GetCrc32(stream);
            }
            try
            {
                queuedFileRepository.SaveChanges();
            }
            catch
            {
                _storageConsumption.Size -= item.Size;
                File.Delete(filePath);
                throw;
            }

            // Cancellation is checked only once the whole file has been processed; the finished
            // archive is then discarded and its size undone.
            if (progress.GetProgressState() == ProgressState.Canceled)
            {
                _storageConsumption.Size -= item.Size;
                File.Delete(filePath);
                throw new OperationCanceledException();
            }

            // The item is not added to _manifest here; callers receive it and do that themselves.
            return item;
        });
    }

    /// <summary>
    /// Produces the plaintext copy at exportPath. A missing archive is fetched from backup first;
    /// an archive whose CRC does not match is deleted and fetched again, and a failed fetch in that
    /// case becomes BrokenFileException.
    /// </summary>
    public async Task<string> UnArchiveFile(SecureFolderItem item, Byte[] key, string exportPath,
        bool uniqueFilePath = false)
    {
        var unArchivedFilePath = _fileService.GetUnArchivedItemUrl(item, exportPath);

        if (uniqueFilePath) unArchivedFilePath = _fileService.CreateUniqueFilePath(unArchivedFilePath);

        var archivedFilePath = _fileService.GetArchivedItemUrl(item);

        if (File.Exists(unArchivedFilePath))
        {
            // Resetting the attributes to Normal clears ReadOnly, which would otherwise make
            // File.Delete throw.
            File.SetAttributes(unArchivedFilePath, FileAttributes.Normal);
            File.Delete(unArchivedFilePath);
        }

        if (!File.Exists(archivedFilePath))
        {
            // A failed restore here propagates as thrown, unlike the broken-file branch below.
            await RestoreFile(item, key);
        }
        else if (CheckIfFileIsBroken(item, archivedFilePath))
        {
            File.Delete(archivedFilePath);
            try
            {
                await RestoreFile(item, key);
            }
            catch
            {
                throw new BrokenFileException();
            }
        }

        DecryptAndDecompressFile(archivedFilePath, unArchivedFilePath, key);


        return unArchivedFilePath;
    }

    /// <summary>
    /// Depth-first walk: each subfolder is queued before its own contents, so a parent always
    /// precedes its children in queuedFolders. For a root holding folder A with a 10-byte file plus
    /// a 5-byte file b, folders become [root, A], files [A's file, b], and 15 is returned. Records
    /// are added here, and GenerateUploadQueue saves them.
    /// </summary>
    private async Task<long> AppendSubitemsToQueue(DirectoryInfo di, Queue<QueuedFolder> queuedFolders,
        Queue<QueuedFile> queuedFiles,
        Guid transactionId, Guid parentId)
    {
        var queuedFolderRepository = GetQueuedFolderRepository();
        var queuedFileRepository = GetQueuedFileRepository();
        var length = 0L;
        var subFolders = di.GetDirectories();

        foreach (var folder in subFolders)
        {
            // The new record's Id becomes the parentId of everything inside it, linking the queued
            // tree.
            var queuedFolder = await queuedFolderRepository.Add(folder.Name, parentId, transactionId);
            queuedFolders.Enqueue(queuedFolder);
            length += await AppendSubitemsToQueue(folder, queuedFolders, queuedFiles, transactionId, queuedFolder.Id);
        }

        var files = di.GetFiles();
        foreach (var file in files)
        {
            var queuedFile = await queuedFileRepository.Add(file.Name, file.FullName, parentId, transactionId);
            queuedFiles.Enqueue(queuedFile);
            length += queuedFile.Length;
        }

        return length;
    }

    /// <summary>
    /// The chosen folder becomes the first queued folder under parentId, which may be null, and the
    /// tuple holds both queues plus the total byte length of all queued files.
    /// </summary>
    public async Task<Tuple<Queue<QueuedFolder>, Queue<QueuedFile>, Int64>> GenerateUploadQueue(ItemInfo path,
        Byte[] key, Guid transactionId, Guid? parentId)
    {
        var queuedFolderRepository = GetQueuedFolderRepository();
        var queuedFileRepository = GetQueuedFileRepository();

        var sourceFolder = await queuedFolderRepository.Add(path.Name, parentId, transactionId);
        var queuedFolders = new Queue<QueuedFolder>();
        queuedFolders.Enqueue(sourceFolder);
        var queuedFiles = new Queue<QueuedFile>();

        var di = new DirectoryInfo(path.Path);

        var length = await AppendSubitemsToQueue(di, queuedFolders, queuedFiles, transactionId, sourceFolder.Id);

        queuedFolderRepository.SaveChanges();

        queuedFileRepository.SaveChanges();
        return Tuple.Create(queuedFolders, queuedFiles, length);
    }

    /// <summary>
    /// Streams results one file at a time: only files archived successfully are yielded, and each
    /// file's queue record is deleted in the finally whatever the outcome. Access errors show their
    /// own message, other errors are logged and shown as a localized upload failure, and neither
    /// stops the loop.
    /// </summary>
    public async IAsyncEnumerable<SecureFolderItem> ArchiveFiles(Queue<QueuedFile> queuedFiles,
        IProgressHandler progress, Byte[] key, bool throwErrorOnCancel = false)
    {
        var queuedFileRepository = GetQueuedFileRepository();

        // Because the flag is reset here, a CancelTasks call made before enumeration starts has no
        // effect.
        _tasksCanceled = false;
        while (queuedFiles.Any())
        {
            if (_tasksCanceled)
            {
                // RemoveAll clears every queued file record in the repository, not only the ones
                // left in this queue.
                queuedFileRepository.RemoveAll();
                queuedFileRepository.SaveChanges();
                break;
            }

            var queuedFile = queuedFiles.Dequeue();
            SecureFolderItem secureFolderItem = null;
            try
            {
                secureFolderItem = await ArchiveFile(queuedFile, progress, key);
                FileAdded(secureFolderItem.Size);
            }
            catch (OperationCanceledException)
            {
                // Without throwErrorOnCancel the canceled file is skipped and the loop moves on to
                // the next one.
                if (throwErrorOnCancel)
                {
                    // Each remaining record is deleted and saved before the cancellation is
                    // rethrown to the consumer.
                    while (queuedFiles.Any())
                    {
                        var file = queuedFiles.Dequeue();
                        queuedFileRepository.Delete(file);
                        queuedFileRepository.SaveChanges();
                    }

                    throw;
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                _notificationService.Error(ex.Message);
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
                _notificationService.Error(_localizationFactory.GetFailedToUploadErrorMessage(queuedFile.Name));
            }
            finally
            {
                queuedFileRepository.Delete(queuedFile);
                queuedFileRepository.SaveChanges();
            }
            if (secureFolderItem != null) yield return secureFolderItem;
        }
    }

    /// <summary>
    /// Turns each queued folder into a folder item in queue order, so parents still precede
    /// children, and deletes its record; one SaveChanges commits all the deletes. The items are not
    /// added to the manifest here.
    /// </summary>
    public List<SecureFolderItem> ArchiveFolders(Queue<QueuedFolder> queuedFolders)
    {
        var repository = GetQueuedFolderRepository();
        var result = new List<SecureFolderItem>();
        while (queuedFolders.TryDequeue(out var queuedFolder))
        {
            var folder = new SecureFolderItem
                {Id = queuedFolder.Id, Name = queuedFolder.Name, IsFolder = true, RootFolderId = queuedFolder.ParentId};
            result.Add(folder);
            repository.Delete(queuedFolder);
        }
        repository.SaveChanges();
        return result;
    }

    /// <summary>
    /// The checks run synchronously before any task exists, so exceptions reach the caller
    /// directly. A missing manifest is restored from backup when it is on, a FileNotFoundException
    /// becomes BrokenFileException, and with backup off a missing manifest is always
    /// BrokenFileException.
    /// </summary>
    public Task CheckManifestFile()
    {
        if (!File.Exists(GetManifestURL()))
        {
            if (_backupService.GetBackupStatus())
            {
                try
                {
                    _backupService.RestoreManifest();
                }
                catch (FileNotFoundException)
                {
                    throw new BrokenFileException();
                }
                catch
                {
                    throw;
                }
            }
            else
            {
                throw new BrokenFileException();
            }
        }
        
        return Task.Run(() =>
        {
        });
    }
    /// <summary>
    /// An item is a ghost when it names a RootFolderId that no folder in the snapshot has;
    /// top-level items with no RootFolderId are kept. Each ghost goes through DeleteFile, so its
    /// local archive, manifest entry and remote copy are removed.
    /// </summary>
    public Task<List<SecureFolderItem>> ClearGhostFiles()
    {
        return Task.Run(() =>
        {
            var items = _manifest.Items.ToArray(); //Prevents crash caused by list modification
            var ghostFiles = _manifest.Items.FindAll(i =>
            {
                if (!i.RootFolderId.HasValue)
                    return false;
                return !items.Any(f => f.IsFolder && f.Id == i.RootFolderId);
            });

            foreach (var ghostFile in ghostFiles) DeleteFile(ghostFile);

            return ghostFiles;
        });
    }

    /// <summary>
    /// Returns ghost items that were deleted plus items still broken after restore attempts.
    /// ClearGhostFilesInBackup is started without an await, so its cloud deletions run alongside
    /// CheckFiles and its errors are only logged.
    /// </summary>
    public Task<List<SecureFolderItem>> CheckManifest()
    {
        return Task.Run(async () =>
        {
            var ghostFiles = await ClearGhostFiles();
            var result = new List<SecureFolderItem>();
            result.AddRange(ghostFiles);
            var fileList = _manifest.Items.ToArray(); //Prevents crash caused by list modification
            ClearGhostFilesInBackup(fileList);
            result.AddRange(await CheckFiles(fileList));
            return result;
        });
    }

    /// <summary>
    /// Each cloud file other than manifest.archive and user_settings.json whose name matches no
    /// item's GetFileName is deleted, by id when the listing gives one and by name otherwise. All
    /// errors are logged and swallowed.
    /// </summary>
    private async Task ClearGhostFilesInBackup(SecureFolderItem[] items)
    {
        try
        {
            if (_backupService.GetBackupStatus())
            {
                var cloudFiles = await _backupService.GetFileListing();

                await foreach (var file in cloudFiles)
                    if (file.Name != "manifest.archive"
                        && file.Name != "user_settings.json"
                        && !items.Any(i => i.GetFileName() == file.Name))
                    {
                        if (String.IsNullOrEmpty(file.Id))
                            _backupService.DeleteFileByName(file.Name);
                        else
                            _backupService.DeleteFile(file.Id);
                    }
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
        }
    }

    /// <summary>
    /// Fetches the key from the phone, decrypts the manifest into a ".decompressed" sidecar and
    /// deserializes it with Newtonsoft. Decrypt errors propagate as thrown, while read or parse
    /// errors become BrokenFileException; the sidecar is removed in every case.
    /// </summary>
    public async Task<SecureFolderManifest> ReadManifest()
    {
        var archivedPath = GetManifestURL();
        var key = (await _phoneService.GetSecureFolderKey()).Data.GetKey();

        var unarchivedPath = archivedPath + ".decompressed";
        try
        {
            DecryptAndDecompressFile(archivedPath, unarchivedPath, key);
        }
        catch
        {
            throw;
        }

        try
        {
            var fileBytes = await File.ReadAllBytesAsync(unarchivedPath);
            var json = System.Text.Encoding.UTF8.GetString(fileBytes);
            _manifest = JsonConvert.DeserializeObject<SecureFolderManifest>(json);
        }
        catch
        {
            throw new BrokenFileException();
        }
        finally
        {
            if (File.Exists(unarchivedPath)) File.Delete(unarchivedPath);
        }

        return _manifest;
    }

    /// <summary>
    /// Loads the manifest with the given key, falling back to defaultManifest. A missing local
    /// archive is restored from backup when possible; otherwise the default is written, and
    /// BrokenFileException is raised if the store still holds archives. An archive that cannot be
    /// decrypted triggers a restore and rewrite, then the same default fallback.
    /// </summary>
    public virtual async Task<SecureFolderManifest> ReadManifest(Byte[] key, SecureFolderManifest defaultManifest)
    {
        // Assigned first so a RemoteId from the restore below lands on the default, and the
        // fallback paths can return it.
        _manifest = defaultManifest;
        var archivedPath = GetManifestURL();
        if (!File.Exists(archivedPath))
        {
            try
            {
                if ( _backupService.GetBackupStatus())
                {
                    _manifest.RemoteId = _backupService.RestoreManifest();
                }

                // This overload fetches its own key from the phone rather than using the key
                // parameter.
                _manifest = await ReadManifest();
            }
            catch (TimeoutException)
            {
                throw;
            }
            catch (FileNotFoundException)
            {
                // A missing manifest leaves nothing to read, so the default is written locally and
                // remotely; archives already in the store could not be mapped, hence the
                // exception.
                await WriteManifestAsync(defaultManifest, key);

                if (Directory.GetFiles(_fileService.GetStorePath()).Length > 0)
                    throw new BrokenFileException();
            }
            catch (BrokenFileException)
            {
                // Timeouts, broken-file and HTTP errors propagate unchanged; only other failures
                // fall back to the default.
                throw;
            }
            catch (HttpRequestException)
            {
                throw;
            }
            catch
            {
                await WriteManifestAsync(defaultManifest, key);
                if (Directory.GetFiles(_fileService.GetStorePath()).Length > 0)
                    throw new BrokenFileException();
            }
        }

        var archivedUnarchivedPath = archivedPath + ".decompressed";
        try
        {
            // A plain IOException is taken as a file still held by another process, so the decrypt
            // is retried every 500 ms with no upper limit. Its subclasses (a missing file, for one)
            // and any other exception leave the loop and go to the recovery branch below.
            while (true)
                try
                {
                    DecryptAndDecompressFile(archivedPath, archivedUnarchivedPath, key);
                    break;
                }
                catch (IOException e) when (e.GetType() == typeof(IOException))
                {
                    await Task.Delay(500);
                }
        }
        catch (Exception e)
        {
            _ = e;
            // 0 means the restore and rewrite below worked and parsing continues after the switch;
            // 1 means the backup holds no manifest; 2 covers any other failure, including the
            // BrokenFileException thrown from the inner catch, which the bare catch turns into
            // this case.
            var nextStep = 0;
            try
            {
                // RestoreManifest is called here whatever the backup status is.
                _manifest.RemoteId = _backupService.RestoreManifest();
                try
                {
                    // The in-memory manifest is written under the key and decrypted at once to
                    // prove the key can read it.
                    await WriteManifestAsync(_manifest, key);
                    DecryptAndDecompressFile(archivedPath, archivedUnarchivedPath, key);
                }
                catch (Exception ex)
                {
                    _ = ex;
                    await WriteManifestAsync(defaultManifest, key);
                    throw new BrokenFileException();
                }
            }
            catch (FileNotFoundException)
            {
                nextStep = 1;
            }
#pragma warning disable CA1416
            catch
            {
                nextStep = 2;
            }
#pragma warning restore CA1416

            // In both fallback cases an empty default manifest replaces the unreadable one. If the
            // store folder still holds archived files, they can no longer be mapped, so
            // BrokenFileException is raised; otherwise the default manifest is returned.
            switch (nextStep)
            {
                case 1:
                {
                    try
                    {
                        await WriteManifestAsync(defaultManifest, key);
                    }
                    catch (FileBackupException)
                    {
                    }
                    finally
                    {
                        // Running in finally, this check also fires when WriteManifestAsync throws
                        // something other than FileBackupException, and its BrokenFileException
                        // replaces that error.
                        if (Directory.GetFiles(_fileService.GetStorePath()).Length > 0)
                            throw new BrokenFileException();
                    }

                    if (File.Exists(archivedUnarchivedPath)) File.Delete(archivedUnarchivedPath);
                    // SaveManifest inside WriteManifestAsync made _manifest the default, so the
                    // default is what is returned.
                    return _manifest;
                }
                case 2:
                {
                    try
                    {
                        await WriteManifestAsync(defaultManifest, key);
                    }
                    catch (FileBackupException)
                    {
                    }
                    finally
                    {
                        if (Directory.GetFiles(_fileService.GetStorePath()).Length > 0)
                        {
                            if (File.Exists(archivedUnarchivedPath)) File.Delete(archivedUnarchivedPath);

                            throw new BrokenFileException();
                        }
                    }

                    if (File.Exists(archivedUnarchivedPath)) File.Delete(archivedUnarchivedPath);
                    return _manifest;
                }
            }
        }

        try
        {
            var fileBytes = await File.ReadAllBytesAsync(archivedUnarchivedPath);
            // The plaintext sidecar is deleted as soon as it is read; the finally covers failures
            // before this line.
            File.Delete(archivedUnarchivedPath);
            var json = Encoding.UTF8.GetString(fileBytes);
            _manifest = JsonConvert.DeserializeObject<SecureFolderManifest>(json);
            // Newtonsoft returns null for a document that is just the JSON null literal, which is
            // treated like any other unreadable manifest.
            if (_manifest == null)
                throw new BrokenFileException();
        }
        catch
        {
            throw new BrokenFileException();
        }
        finally
        {
            if (File.Exists(archivedUnarchivedPath)) File.Delete(archivedUnarchivedPath);
        }

        return _manifest;
    }

    /// <summary>
    /// As a Newtonsoft error handler it marks each error as handled, so deserialization skips the
    /// failing member and continues; the message is read and discarded.
    /// </summary>
    private void HandleDeserializationError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs errorArgs)
    {
        _ = errorArgs.ErrorContext.Error.Message;
        errorArgs.ErrorContext.Handled = true;
    }

    /// <summary>
    /// Always saves locally first; with backup on it then updates the remote copy under the known
    /// RemoteId or, when none is known, one found by name, and uploads a new copy only when the
    /// name lookup throws FileNotFoundException. Other remote failures show a localized notice
    /// instead of throwing.
    /// </summary>
    public async Task WriteManifestAsync(SecureFolderManifest manifest, Byte[] key)
    {
        SaveManifest(manifest, key);
        if (_backupService.GetBackupStatus())
        {
            var archivedPath = GetManifestURL();
            // After SaveManifest, _manifest is the manifest passed in, so this check and the
            // _manifest.RemoteId writes below touch the same object.
            if (manifest.RemoteId == null)
            {
                try
                {
                    _manifest.RemoteId = await _backupService.GetRemoteIdByName("manifest.archive");
                    // Saved again so the local archive carries the found RemoteId before it is
                    // sent to the backup.
                    SaveManifest(_manifest, key);
                    await _backupService.UpdateFile(archivedPath, _manifest.RemoteId);
                }
                catch (FileNotFoundException)
                {
                    // The id from a fresh upload is kept in memory only; the next save writes it
                    // into the archive.
                    _manifest.RemoteId = await _backupService.UploadFile(archivedPath);
                }
                catch
                {
                    _notificationService.Error(_localizationFactory.GetFileStructureNotSyncedErrorMessage());
                }
            }
            else
            {
                try
                {
                    // If the stored remote id is stale, the update fails, the id is looked up again
                    // by name, and the manifest is saved and updated under it. A new upload happens
                    // only if the name lookup finds nothing.
                    await _backupService.UpdateFile(archivedPath, _manifest.RemoteId);
                }
                catch
                {
                    try
                    {
                        _manifest.RemoteId = await _backupService.GetRemoteIdByName("manifest.archive");
                        SaveManifest(_manifest, key);
                        await _backupService.UpdateFile(archivedPath, _manifest.RemoteId);
                    }
                    catch (FileNotFoundException)
                    {
                        _manifest.RemoteId = await _backupService.UploadFile(archivedPath);
                        SaveManifest(_manifest, key);
                    }
                    catch
                    {
                        _notificationService.Error(_localizationFactory.GetFileStructureNotSyncedErrorMessage());
                    }
                }
            }
        }
    }

    /// <summary>
    /// The manifest is written with System.Text.Json but read back with Newtonsoft, so any change
    /// to the manifest models must serialize the same way under both. Writing to a temp file and
    /// moving it leaves the archive path holding a complete file except in the short gap between
    /// delete and move.
    /// </summary>
    private void SaveManifest(SecureFolderManifest manifest, Byte[] key)
    {
        var archivedPath = GetManifestURL();
        // Modifed is stamped on the current _manifest before serializing, so the timestamp reaches
        // the file only when manifest is that same object, as when callers pass _manifest.
        _manifest.Modifed = DateTime.Now;
        var tempPath = GetTempManifestURL();
        using (var memStream = new MemoryStream(System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(manifest)))
        {
            CompressAndEncryptFile(memStream, tempPath, key);
        }
        // File.Move throws if the target exists, so the old archive must be gone first.
        // TryDeleteFile retries while the file is held by another process.
        TryDeleteFile(archivedPath);
        File.Move(tempPath, archivedPath);
        _manifest = manifest;
    }
    /// <summary>
    /// Blocks the calling thread with Thread.Sleep while it waits, unlike the Task.Delay loop in
    /// ReadManifest.
    /// </summary>
    private void TryDeleteFile(string filePath)
    {
        // A plain IOException (a file held by another process) is retried every 500 ms until the
        // delete succeeds; any other error, such as denied access, is thrown.
        while (true)
            try
            {
                if(File.Exists(filePath))
                    File.Delete(filePath);
                break;
            }
            catch (IOException e) when (e.GetType() == typeof(IOException))
            {
                Thread.Sleep(500);
            }
    }

    public async Task SetupDevice()
    {
        await SetupDevice("");
    }

    /// <summary>
    /// Only stores the login hint under the credential name shown; the parameterless overload
    /// stores an empty string.
    /// </summary>
    public async Task SetupDevice(string loginHint)
    {
        _credentialService.SetCredential("L8P8/backupFolder", loginHint);
    }

    /// <summary>
    /// Downloads the archive into its store-relative path. With no RemoteId the file is found by
    /// name and the returned id is saved into the manifest; FileRestoreException is logged, shown
    /// to the user and rethrown, while other errors propagate without a notice.
    /// </summary>
    public async Task RestoreFile(SecureFolderItem item, Byte[] key)
    {
        try
        {
            var relativeDownloadPath = _fileService.GetRelativePath(item.GetFileName());

            if (item.RemoteId == null)
            {
                item.RemoteId = await _backupService.RestoreFileByName(item.GetFileName(), relativeDownloadPath);
                await WriteManifestAsync(_manifest, key);
            }
            else
            {
                await _backupService.RestoreFile(item.RemoteId, relativeDownloadPath);
            }
        }
        catch (FileRestoreException ex)
        {
            _logger.Log(ex);
            _notificationService.Error(_localizationFactory.GetFailedToRestoreFileErrorMessage(item.Name));
            throw;
        }
    }

    /// <summary>
    /// Re-encrypts an edited plaintext file back over its archive. Any failure ends in the catch,
    /// which shows a Windows notification naming the file and does not rethrow.
    /// </summary>
    private async Task OnFileChanged(string fileIn, string fileOut, bool withAccessRequest)
    {
        try
        {
            var request = _messageRequestFactory.CreateSaveChangesToFileRequest();

            var getSecureFolderKeyResponse = await _phoneService.GetSecureFolderKey(request, withAccessRequest);
            var key = getSecureFolderKeyResponse.Data.GetKey();
            // Encrypting to a ".temp" sibling leaves the existing archive intact until the
            // capacity check has passed.
            var tempOutput = fileOut + ".temp";

            using (var readStream = new FileStream(fileIn, FileMode.Open))
            {
                CompressAndEncryptFile(readStream, tempOutput, key);
            }

            // The archive's file name is the item's Guid, so the manifest entry is found by
            // parsing it; a name that is not a Guid throws and lands in the catch.
            var fileId = Guid.Parse(Path.GetFileNameWithoutExtension(fileOut));
            var existingFile = _manifest.Items.Find(i => i.Id == fileId);
            var oldSize = existingFile.Size;
            // Only the change in size counts: old 200, new 350 and used 900 against capacity 1000
            // give 350 - 200 + 900 = 1050, so the edit is rejected and the temp file removed.
            if (new FileInfo(tempOutput).Length - oldSize + _storageConsumption.Size > _storageConsumption.Capacity)
            {
                File.Delete(tempOutput);
                throw new StorageOutOfSpaceException();
            }

            if (File.Exists(fileOut)) File.Delete(fileOut);

            File.Move(tempOutput, fileOut);

            var fileBytes = await File.ReadAllBytesAsync(fileOut);
            _storageConsumption.Size += fileBytes.Length - oldSize;
            using (var readStream = new FileStream(fileOut, FileMode.Open))
            {
                var crc32 = new CRC32();
                existingFile.Size = fileBytes.Length;
                existingFile.CRC = crc32.GetCrc32(readStream);
            }
            if (_backupService.GetBackupStatus())
                await _backupService.UpdateFile(fileOut, existingFile.RemoteId);
            await WriteManifestAsync(_manifest, key);
            FileChanged(oldSize, fileBytes.Length);
        }
        catch
        {
            var fileId = Guid.Parse(Path.GetFileNameWithoutExtension(fileOut));
            var existingFile = _manifest.Items.Find(i => i.Id == fileId);
            _windowsNotificationService.Error("Failure", $@"Changes to file {existingFile.Name} is not synced");
        }
    }

    /// <summary>
    /// When the remote and local user ids differ, every queued file and folder record is dropped so
    /// earlier pending uploads are not resumed.
    /// </summary>
    private async Task CheckIfNewUser()
    {
        var remoteUserId = await _userService.GetUserIdAsync();
        var localUserId = _userService.GetLocalUserId();
        if(remoteUserId != localUserId){
            ClearQueuedItems();
        }
    }

    /// <summary>
    /// Each call resolves from the provider, so whether two calls share tracked changes depends on
    /// how the repository is registered.
    /// </summary>
    private IQueuedFileRepository GetQueuedFileRepository()
    {
        return _serviceProvider.GetRequiredService<IQueuedFileRepository>();
    }

    private IQueuedFolderRepository GetQueuedFolderRepository()
    {
        return _serviceProvider.GetRequiredService<IQueuedFolderRepository>();
    }

    /// <summary>
    /// Items are checked one after another; a check can restore a missing or corrupt archive from
    /// backup as a side effect.
    /// </summary>
    private async Task<List<SecureFolderItem>> CheckFiles(SecureFolderItem[] items)
    {
        var brokenFiles = new List<SecureFolderItem>();
        foreach (var item in items)
            if (!item.IsFolder)
                if (await CheckIfFileIsBroken(item))
                    brokenFiles.Add(item);
        return brokenFiles;
    }

    /// <summary>
    /// Each store file whose Guid name matches no manifest file and no queued file record is
    /// deleted, with delete errors ignored. The result is true if any such file was found, even
    /// when its deletion failed, and a file name that is not a Guid throws.
    /// </summary>
    public async Task<bool> CheckLocalFiles()
    {
        var queuedFileRepository = GetQueuedFileRepository();

        var files = Directory.GetFiles(_fileService.GetStorePath());
        var items = _manifest.Items.ToList();
        var missingFileFound = false;
        foreach (var filePath in files)
        {
           var fileId = Guid.Parse(Path.GetFileNameWithoutExtension(filePath));
           var isQueued = await queuedFileRepository.GetAll().AnyAsync(qf => qf.Id == fileId);
            if (!items.Any(item => !item.IsFolder && item.Id == fileId) && !isQueued)
            {
                try
                {
                    File.Delete(filePath);
                }
                catch{
                    
                }
                missingFileFound = true;
            }
        }

        return missingFileFound;
    }

    /// <summary>
    /// A missing archive is restored and counts as fine if that works; a CRC mismatch leads to
    /// delete, restore and a second CRC check. True comes back only when the mismatch survives the
    /// restore or an HTTP 404 occurs (a 500 gives false); every other failure gives false.
    /// </summary>
    private async Task<bool> CheckIfFileIsBroken(SecureFolderItem item)
    {
        try
        {
            var key = (await _phoneService.GetSecureFolderKey()).Data.GetKey();
            var filePath = _fileService.GetArchivedItemUrl(item);

            if (!File.Exists(filePath))
            {
                await RestoreFile(item, key);
            }
            else if (CheckIfFileIsBroken(item, filePath))
            {
                File.Delete(filePath);
                await RestoreFile(item, key);
                return CheckIfFileIsBroken(item, filePath);
            }

            return false;
        }
        catch(HttpRequestException hre)
        {
            if(hre.StatusCode == System.Net.HttpStatusCode.NotFound)
               return true;
            return false;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Recomputes the CRC over the archive bytes and compares it with the value stored when the
    /// archive was written.
    /// </summary>
    private bool CheckIfFileIsBroken(SecureFolderItem item, string filePath)
    {
        uint fileHash = 0;

        using (var stream = new FileStream(filePath, FileMode.Open))
        {
            var crc32 = new CRC32();
            fileHash = crc32.GetCrc32(stream);
        }

        return item.CRC != fileHash;
    }

    /// <summary>
    /// Archives are written through KeyShare but read back through _compressionService, so both
    /// must agree on the format.
    /// </summary>
    private void CompressAndEncryptFile(Stream inStream, string outputPath, Byte[] key)
    {
        KeyShare.CompressAndEncryptFile(inStream, outputPath, key);
    }

    private void CompressAndEncryptFile(string inPath, string outputPath, IProgressHandler progress, Byte[] key)
    {
        KeyShare.CompressAndEncryptFile(inPath, outputPath, progress, key);
    }

    private void DecryptAndDecompressFile(string inputPath, string outputPath, Byte[] key)
    {
        _compressionService.DecryptAndDecompressFile(inputPath, outputPath, key);
    }

    /// <summary>
    /// Deletes the top-level files in the app-data folder, manifest.archive included, ignoring each
    /// failure; subfolders are left alone.
    /// </summary>
    public Task ClearSecureFolderStore()
    {
        return Task.Run(() =>
        {
            var directoryPath = _fileService.GetAppDataPath();
            if (Directory.Exists(directoryPath))
            {
                var di = new DirectoryInfo(directoryPath);
                foreach (var file in di.GetFiles())
                    try
                    {
                        file.Delete();
                    }
                    catch { }
            }
        });
    }

    /// <summary>
    /// Top-level file deletions ignore errors, but a failing subfolder deletion propagates.
    /// </summary>
    public void ClearStore()
    {
        var di = new DirectoryInfo(_fileService.GetStorePath());
        foreach (var file in di.GetFiles()) { try {if(file.Exists) file.Delete(); } catch{} }

        foreach (var subdir in di.GetDirectories())
        {

            if (subdir.Exists)
            {
                Directory.Delete(subdir.FullName, true);
            }
                
        }
    }

    /// <summary>
    /// Only flips the status; nothing already in the backup is removed.
    /// </summary>
    public async Task DisableBackup()
    {
        _backupService.SetBackupStatus(false);
    }

    /// <summary>
    /// Backup is switched on before the write so WriteManifestAsync pushes the manifest; that call
    /// is not awaited, so the success notice can appear before the upload ends.
    /// </summary>
    public async Task EnableBackup()
    {
        _backupService.SetBackupStatus(true);
        var response = await _phoneService.GetSecureFolderKey();
        WriteManifestAsync(_manifest, response.Data.GetKey());
        _notificationService.Success(_localizationFactory.GetFilesBeingBackedUpSuccessMessage());
    }

    /// <summary>
    /// When the backup holds a manifest, the local store is cleared and the restored manifest is
    /// read with the phone key; archives are then fetched on demand. When the backup has none,
    /// EnableBackup uploads the current manifest, which is returned.
    /// </summary>
    public async Task<SecureFolderManifest> EnableAndRestoreBackup()
    {
        _backupService.SetBackupStatus(true);
        string manifestRemoteId;
        try
        {
            manifestRemoteId = _backupService.RestoreManifest();
            // Clearing only after a successful restore leaves local archives untouched when the
            // backup has no manifest.
            ClearStore();
        }
        catch (FileNotFoundException)
        {
            EnableBackup();
            return _manifest;
        }

        _notificationService.Success(_localizationFactory.GetFilesBeingRestoredSuccessMessage());
        _manifest = await ReadManifest();
        _manifest.RemoteId = manifestRemoteId;
        return _manifest;
    }

    /// <summary>
    /// Uploads the manifest as a new remote file and keeps the returned id in memory; it is not
    /// written into the local archive here.
    /// </summary>
    public async void BackupManifest()
    {
        var archivedPath = GetManifestURL();
        _manifest.RemoteId = await _backupService.UploadFile(archivedPath);
    }

    /// <summary>
    /// Decrypts the item into the temp folder and hands it to the watcher with its archive's
    /// relative path, so later edits flow back through OnFileChanged. Every error becomes a user
    /// notice; only the generic branch removes the temp copy.
    /// </summary>
    public async Task OpenFile(SecureFolderItem item, Byte[] key)
    {
        var tempFilePath = "";
        try
        {
            var downloadPath = Constants.TEMP_PATH;

            tempFilePath = await UnArchiveFile(item, key, downloadPath);
            if (File.Exists(tempFilePath)) _fileWatcherStore.StartAndWatchFile(tempFilePath, _fileService.GetRelativePath(item.GetFileName()));
        }
        catch (FileRestoreException ex)
        {
            _logger.Log(ex);
            _notificationService.Error(_localizationFactory.GetFailedToRestoreFileErrorMessage(item.Name));
        }
        catch (BrokenFileException ex)
        {
            _logger.Log(ex);
            _notificationService.Error(_localizationFactory.GetFileIsBrokenErrorMessage(item.Name));
        }
        catch (Exception e)
        {
            if (File.Exists(tempFilePath)) File.Delete(tempFilePath);

            _logger.Log(e);
            _notificationService.Error(_localizationFactory.GetFailedToOpenItemErrorMessage(item.Name));
        }
    }

    /// <summary>
    /// Only ArchiveFiles reads the flag, at its next file boundary; the file in progress runs to
    /// completion.
    /// </summary>
    public void CancelTasks()
    {
        _tasksCanceled = true;
    }

    /// <summary>
    /// Runs in the background and is not awaited, so callers cannot tell when the save has
    /// finished.
    /// </summary>
    public void SaveQueue()
    {
        Task.Run(() =>
        {
            var qfr = GetQueuedFolderRepository();
            GetQueuedFileRepository().SaveChanges();
            qfr.SaveChanges();
        });
    }

    public bool HasAnyQueuedItem()
    {
        var queuedFolderRepository = GetQueuedFolderRepository();
        return GetQueuedFileRepository().GetAll().Any() || queuedFolderRepository.GetAll().Any();
    }

    public Task<QueuedFolder> EnqueueFolder(string name, Guid? parentId, Guid transactionId)
    {
        var queuedFolderRepository = GetQueuedFolderRepository();
        return queuedFolderRepository.Add(name, parentId, transactionId);
    }

    public Task<QueuedFile> EnqueueFile(string name, string fullName, Guid? parentId, Guid transactionId)
    {
        var queuedFileRepository = GetQueuedFileRepository();
        return queuedFileRepository.Add(name, fullName, parentId, transactionId);
    }

    public void ClearQueuedItems()
    {
        var queuedFolderRepository = GetQueuedFolderRepository();
        GetQueuedFileRepository().RemoveAll();
        queuedFolderRepository.RemoveAll();
        GetQueuedFileRepository().SaveChanges();
        queuedFolderRepository.SaveChanges();
    }

    /// <summary>
    /// For each record with UploadStarted: if it was encrypted and the manifest holds the item, the
    /// upload finished and only the record is removed. Otherwise the partial archive is deleted and
    /// FileChanged reports its length going to 0, while the record itself is kept.
    /// </summary>
    public void ClearPartiallyUploadedFiles()
    {
        var qfr = GetQueuedFileRepository();
        foreach (var queuedFile in qfr.GetAll().Where(f => f.UploadStarted).ToList())
        {
            if (queuedFile.IsEncryptedAndCompressed &&
                _manifest.Items.Any(item => !item.IsFolder && queuedFile.Id == item.Id))
            {
                qfr.Delete(queuedFile);
                qfr.SaveChanges();
            }
            else
            {
                var filePath = Path.Combine(_fileService.GetStorePath(), queuedFile.GetArchivedFileName());
                if (File.Exists(filePath))
                {
                    FileChanged?.Invoke(new FileInfo(filePath).Length, 0);
                    File.Delete(filePath);
                }
            }
        }
    }

    /// <summary>
    /// File records come first, then folder records.
    /// </summary>
    public List<QueuedItem> GetQueuedItems()
    {
        var queuedFolderRepository = GetQueuedFolderRepository();
        var queuedFileRepository = GetQueuedFileRepository();
        var queuedItems = new List<QueuedItem>();
        queuedItems.AddRange(queuedFileRepository.GetAll().ToList());
        queuedItems.AddRange(queuedFolderRepository.GetAll().ToList());
        return queuedItems;
    }
    public void ClearQueue(Queue<QueuedFolder> folders, Queue<QueuedFile> files)
    {
        var queuedFileRepository = GetQueuedFileRepository();
        var queuedFolderRepository = GetQueuedFolderRepository();

        ClearQueue(queuedFileRepository, queuedFolderRepository, folders, files);
    }
    /// <summary>
    /// Deletes only the records in the given queues, iterating without dequeuing so the queues keep
    /// their contents, then saves each repository once.
    /// </summary>
    public void ClearQueue(IQueuedFileRepository queuedFileRepository, IQueuedFolderRepository queuedFolderRepository, Queue<QueuedFolder> folders, Queue<QueuedFile> files)
    {
        foreach (var queuedFile in files)
        {
            queuedFileRepository.Delete(queuedFile);
        }
        foreach (var queuedFolder in folders)
        {
            queuedFolderRepository.Delete(queuedFolder);
        }
        queuedFileRepository.SaveChanges();
        queuedFolderRepository.SaveChanges();
    }

}
