/*
 * Unlocking gets a key from the phone service, reads and checks the manifest, refreshes storage
 * figures, raises the unlock events and then backs up files that have no remote copy yet. Edits
 * such as creating, renaming, moving or deleting change Manifest.Items in memory first and then
 * write the whole manifest through SaveManifest. Imports register a progress entry in the upload
 * list, archive through the secure folder service, add the result to the manifest and save, then
 * start the cloud upload without awaiting it. Views learn of every change only through the events.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Windows;
using Domain.Exceptions;
using Domain.Models;
using AlvoNor.Infrastructure.Extensions;
using AlvoNor.Infrastructure.Types;
using AlvoNor.Models;
using AlvoNor.Properties;
using AlvoNor.Services;
using AlvoNor.ViewModels;
using BrariZo.Exceptions;
using BrariZo.Factories;
using BrariZo.Models;
using BrariZo.Models.ResponseModels;
using BrariZo.Services;

namespace AlvoNor.Stores;

/// <summary>
/// The app's view of the secure folder: holds the decrypted manifest while unlocked, and runs
/// imports, exports, moves, deletes and backup through ISecureFolderService, IBackupService and
/// the key from IPhoneService. Dispose resets it to the locked, empty state, so the singleton
/// serves the next login.
/// </summary>
internal class SecureFolderStore : ISecureFolderStore
{
    private readonly ISecureFolderService _secureFolderService;
    private readonly IBackupService _backupService;
    private readonly IPhoneService _phoneService;
    private readonly IFileService _fileService;
    private readonly IUserService _userService;
    private readonly IIconStore _iconStore;
    private readonly ISettingsService _settingsService;
    private readonly IMessageRequestFactory _messageRequestFactory;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationFactory _localizationFactory;
    private readonly IModalService _modalService;
    private readonly ILogger _logger;
    /// <summary>
    /// Lets only one WriteManifestAsync run at a time, for example when a background BackupAndSave
    /// overlaps a foreground import.
    /// </summary>
    private readonly SemaphoreSlim _manifestLock = new(1, 1);
    /// <summary>
    /// Progress entries of imports. CancelAllUploads and HasUploadingProcess read them under this
    /// list's lock, and Reset clears them.
    /// </summary>
    private readonly List<ItemProcessingProgressModel> _uploads = new();
    /// <summary>
    /// Progress entries of cloud uploads, added by BackupItem and read by HasBackupProcess.
    /// </summary>
    private readonly List<ItemProcessingProgressModel> _backupUploads = new();

    public SecureFolderStore(ISecureFolderService secureFolderService, IBackupService backupService,
        IPhoneService phoneService, IFileService fileService, IUserService userService, IIconStore iconStore, ISettingsService settingsService,
        IMessageRequestFactory messageRequestFactory, INotificationService notificationService,
        ILocalizationFactory localizationFactory, IModalService modalService, ILogger logger)
    {
        _secureFolderService = secureFolderService;
        _backupService = backupService;
        _phoneService = phoneService;
        _fileService = fileService;
        _userService = userService;
        _iconStore = iconStore;
        _settingsService = settingsService;
        _messageRequestFactory = messageRequestFactory;
        _notificationService = notificationService;
        _localizationFactory = localizationFactory;
        _modalService = modalService;
        _logger = logger;
        // The handlers ignore the sizes they are passed and report the service's total used size
        // instead.
        _secureFolderService.FileAdded += size => StoreSizeChanged?.Invoke(_secureFolderService.GetUsedStorageSize());
        _secureFolderService.FileChanged += (oldSize, newSize) => StoreSizeChanged?.Invoke(_secureFolderService.GetUsedStorageSize());
    }

    public event Action? SecureFolderUnlocked;
    public event Action? SecureFolderUnlockingFinished;
    public event Action<bool>? SecureFolderLocked;
    public event Action? CurrentFolderChanged;
    public event Action<string>? Searched;
    public event Action<IEnumerable<SecureFolderItem>>? FoldersDeleted;
    public event Action<IEnumerable<SecureFolderItem>>? FoldersAdded;
    public event Action<SecureFolderItem>? FolderRenamed;
    public event Action? BrokenFileFound;
    public event Action? ItemsChanged;
    public event Action<long>? StoreSizeChanged;
    public event Action? StoreSizeUncertainChanged;
    public event Action<Guid?, Guid?, bool>? ItemMoved;
    public event Action<ItemInfo>? DuplicateFileImported;
    public event Action<ItemInfo>? DuplicateFolderImported;
    public event Action<ItemProcessingProgressModel>? ItemUploadStarted;
    public event Action<ItemProcessingProgressModel>? ItemBackupUploadStarted;

    /// <summary>
    /// The whole manifest is replaced on unlock, on backup restore and on reset, so code should not
    /// keep an old reference to it.
    /// </summary>
    public SecureFolderManifest Manifest { get; set; } = new();
    public List<string> UsedCloudStorages { get; set; } = new();
    /// <summary>
    /// A null value means the root folder.
    /// </summary>
    public Guid? CurrentFolderId { get; set; }
    public string CurrentFolderName { get; set; }
    public bool Unlocked { get; set; }

    #region Lock and unlock

    /// <summary>
    /// The unlock runs on the thread pool and this method returns at once. Failures are logged and
    /// passed to onError on that background thread, not on the UI thread.
    /// </summary>
    public void UnlockManifest(Action<Exception> onError)
    {
        _ = Task.Run(async () =>
        {
            try
            {
                var response = await _phoneService.GetSecureFolderKey(_messageRequestFactory.CreateUnlockRequest(), true);
                await Unlock(response.Data.GetKey());
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
                onError(ex);
            }
        });
    }

    /// <summary>
    /// Unlike UnlockManifest, this sends no request object and lets exceptions reach the caller.
    /// </summary>
    public async Task ForceUnlockManifest()
    {
        var response = await _phoneService.GetSecureFolderKey();
        await Unlock(response.Data.GetKey());
    }

    private async Task Unlock(byte[] key)
    {
        // A later start has the user's id stored from pairing.
        await _userService.InitializeUser();
        // The app data and store folders must exist before the manifest is read.
        await CheckIfLocalAppDataFolderAndStoreCreated();
        var defaultManifest = new SecureFolderManifest();
        var brokenManifest = false;
        try
        {
            Manifest = await _secureFolderService.ReadManifest(key, defaultManifest);
        }
        catch (BrokenFileException ex)
        {
            // The service has already written the empty default manifest in place of the
            // unreadable one.
            _logger.Log(ex);
            Manifest = defaultManifest;
            brokenManifest = true;
        }

        // Partial uploads are cleared before CheckManifest runs, so leftovers of an interrupted
        // import are not reported.
        _secureFolderService.ClearPartiallyUploadedFiles();
        var brokenFiles = await _secureFolderService.CheckManifest();
        if (brokenFiles.Count > 0)
        {
            // The key already in hand is reused, so no second key request goes to the phone.
            await SaveManifest(key);
        }

        // The capacity is needed before any import: ArchiveFile checks against it.
        await RefreshStorageConsumption();
        // The view always starts at the root after an unlock.
        CurrentFolderId = null;
        CurrentFolderName = null;
        Unlocked = true;
        // Listeners swap the window's state, so they run on the UI thread.
        Application.Current.Dispatcher.Invoke(() => SecureFolderUnlocked?.Invoke());
        // Raised once the unlocked state listens.
        if (brokenManifest)
            BrokenFileFound?.Invoke();
        else if (brokenFiles.Count > 0)
            Application.Current.Dispatcher.Invoke(() => _modalService.OpenTamperedFilesModal(brokenFiles));

        // The sync runs after the UI has switched to the unlocked state.
        // SecureFolderUnlockingFinished is raised only after the sync and on the calling thread,
        // not through the dispatcher.
        await SyncWithCloud(key);
        SecureFolderUnlockingFinished?.Invoke();
    }

    public void LockManifest(bool timedOut = false)
    {
        // The state is cleared before listeners hear of the lock, so they already see an empty
        // manifest.
        Reset();
        SecureFolderLocked?.Invoke(timedOut);
    }

    /// <summary>
    /// Leaves the store locked and empty, with keys dropped; events keep their subscribers.
    /// </summary>
    private void Reset()
    {
        // Uploads are cancelled first, while their entries are still in the lists. Backup-service
        // tasks are cancelled only through CancelAllTasks.
        CancelAllUploads();
        Unlocked = false;
        // Once the keys are removed, any later save has to fetch a new key from the phone.
        _phoneService.RemoveKeys();
        Manifest = new SecureFolderManifest();
        CurrentFolderId = null;
        CurrentFolderName = null;
        lock (_uploads) _uploads.Clear();
        lock (_backupUploads) _backupUploads.Clear();
    }

    public void Dispose()
    {
        Reset();
    }

    #endregion

    #region Storage and backup

    public void CancelAllUploads()
    {
        List<ItemProcessingProgressModel> running;
        // A snapshot of the Pending entries is taken under the lock, so Cancel runs outside the
        // lock. Completed and failed entries are left alone.
        lock (_uploads) running = _uploads.Where(u => u.ProgressState == ProgressState.Pending).ToList();
        foreach (var upload in running)
        {
            upload.Cancel();
        }
        // This stops the service's own archiving work, which the progress entries alone may not
        // reach.
        _secureFolderService.CancelTasks();
    }

    public void CancelAllTasks()
    {
        CancelAllUploads();
        _backupService.CancelAllTasks();
    }

    public bool HasUploadingProcess()
    {
        // Finished and failed entries stay in the list until Reset, but only Pending ones count
        // here.
        lock (_uploads) return _uploads.Any(u => u.ProgressState == ProgressState.Pending);
    }

    public bool HasBackupProcess()
    {
        lock (_backupUploads) return _backupUploads.Any(u => u.ProgressState == ProgressState.Pending);
    }

    /// <summary>
    /// This does nothing while backup is off. Files whose RemoteId is null are uploaded one at a
    /// time. A failed upload keeps a null RemoteId, so the next sync tries it again.
    /// </summary>
    public async Task SyncWithCloud(byte[] key)
    {
        if (!_backupService.GetBackupStatus())
            return;

        // ToList takes a snapshot, so changes to the manifest during the awaits cannot break the
        // loop.
        foreach (var item in Manifest.Items.Where(i => !i.IsFolder && i.RemoteId == null).ToList())
        {
            await BackupItem(item);
        }
        // The manifest is written once after all uploads, so every RemoteId set during the loop is
        // stored together.
        await SaveManifest(key);
    }

    private async Task BackupItem(SecureFolderItem item)
    {
        // The progress entry is made before the upload, so ItemBackupUploadStarted listeners can
        // follow it from the start.
        var progress = new ItemProcessingProgressModel(item.Name, false, _fileService.GetArchivedItemUrl(item), item.Size);
        lock (_backupUploads) _backupUploads.Add(progress);
        ItemBackupUploadStarted?.Invoke(progress);
        try
        {
            // Neither catch rethrows, so one failed or cancelled upload does not stop the
            // SyncWithCloud or BackupAndSave loop. On cancel, RemoteId stays null and no state is
            // set here.
            item.RemoteId = await _backupService.UploadFile(item, progress);
            progress.SetProgressState(ProgressState.Completed);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
            progress.SetProgressState(ProgressState.Failed);
        }
    }

    public void UpdateStorageConsumption()
    {
        // The task is not awaited. RefreshStorageConsumption catches its own errors, so nothing
        // escapes from it.
        _ = RefreshStorageConsumption();
    }

    private async Task RefreshStorageConsumption()
    {
        // The local size is shown at once, then replaced by the server's figure when it arrives.
        // If the server call fails, the local size stays and StoreSizeUncertainChanged is raised.
        StoreSizeChanged?.Invoke(_secureFolderService.GetUsedStorageSize());
        try
        {
            var consumption = await _secureFolderService.GetStorageConsumptionAsync();
            StoreSizeChanged?.Invoke(consumption.Size);
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
            StoreSizeUncertainChanged?.Invoke();
        }
    }

    public Task CheckIfLocalAppDataFolderAndStoreCreated(bool firstTime = true)
    {
        // CreateDirectory does nothing for folders that already exist, so this can run on every
        // unlock.
        Directory.CreateDirectory(_fileService.GetAppDataPath());
        Directory.CreateDirectory(_fileService.GetStorePath());
        return Task.CompletedTask;
    }

    public void TurnOffBackup()
    {
        // Only the local switch: the remote store is kept (pairing and unpaired starts use this).
        _backupService.DisableBackup();
    }

    public Task TurnOnBackup(string cloudStorageName)
    {
        // The storage name is saved before backup is switched on, so the backup service can read
        // it.
        Settings.Default.CloudStorage = cloudStorageName;
        Settings.Default.Save();
        _backupService.SetBackupStatus(true);
        return Task.CompletedTask;
    }

    public async Task InitUsedCloudStorages()
    {
        try
        {
            // If this fails, the previous list is kept.
            UsedCloudStorages = await _backupService.GetUsedCloudStorages();
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
        }
    }

    /// <summary>
    /// Steps run in order: switch on, upload files missing a remote copy, then push the settings.
    /// The success notice appears only if none of these throws.
    /// </summary>
    public async Task EnableBackup(byte[] key, string cloudStorageName)
    {
        await TurnOnBackup(cloudStorageName);
        await SyncWithCloud(key);
        await UpdateSettingsInBackup();
        _notificationService.Success(_localizationFactory.GetFilesBeingBackedUpSuccessMessage());
    }

    public async Task EnableAndRestoreBackup()
    {
        // The restored manifest replaces the local one before the settings are fetched.
        Manifest = await _secureFolderService.EnableAndRestoreBackup();
        try
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // The settings file is restored into a new temporary folder under its settings file
            // name, then deserialized into the user settings.
            var path = await _backupService.RestoreFileByName(_settingsService.GetSettingsFileName(), folder);
            _settingsService.SetUserSettings(JsonSerializer.Deserialize<UserSettings>(File.ReadAllText(path)));
            Directory.Delete(folder, true);
        }
        catch (Exception ex)
        {
            // A backup without stored settings keeps the local ones.
            _logger.Log(ex);
        }
        // The previous current-folder id may not exist in the restored manifest, so the view goes
        // back to the root.
        GoToRootFolder();
        ItemsChanged?.Invoke();
    }

    public async Task DisableBackup()
    {
        // The phone must answer the disable request first. If it throws, backup stays on.
        await _phoneService.GetSecureFolderKey(_messageRequestFactory.CreateDisableSafeSyncRequest(), true);
        await DisableBackupForce();
    }

    public async Task DisableBackupForce()
    {
        await _secureFolderService.DisableBackup();
        foreach (var item in Manifest.Items)
        {
            // Clearing every RemoteId means a later EnableBackup uploads all files again, since
            // SyncWithCloud picks items whose RemoteId is null.
            item.RemoteId = null;
        }
        Manifest.RemoteId = null;
        Settings.Default.CloudStorage = null;
        Settings.Default.Save();
        // No key is passed, so SaveManifest fetches one from the phone.
        await SaveManifest();
    }

    public async Task UpdateSettingsInBackup()
    {
        if (!_backupService.GetBackupStatus())
            return;

        // The upload takes its remote name from the file name, so the file gets the settings
        // name in a folder of its own.
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, _settingsService.GetSettingsFileName());
        try
        {
            File.WriteAllText(path, JsonSerializer.Serialize(_settingsService.GetUserSettings()));
            try
            {
                // An existing remote settings file is updated by name. If there is none, the
                // FileNotFoundException leads to a fresh upload. Other errors are only logged.
                await _backupService.UpdateFileByName(path, _settingsService.GetSettingsFileName());
            }
            catch (FileNotFoundException)
            {
                await _backupService.UploadFile(path);
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    private async Task SaveManifest(byte[] key = null)
    {
        // A missing key is fetched before the semaphore is taken, so the lock is never held during
        // the phone round trip.
        key ??= (await _phoneService.GetSecureFolderKey()).Data.GetKey();
        await _manifestLock.WaitAsync();
        try
        {
            await _secureFolderService.WriteManifestAsync(Manifest, key);
        }
        finally
        {
            _manifestLock.Release();
        }
    }

    #endregion

    #region Browse

    public void Search(string value)
    {
        Searched?.Invoke(value);
    }

    public void ForceUpdateItems()
    {
        // Listeners reload the items without any change to the manifest.
        ItemsChanged?.Invoke();
    }

    public void SetCurrentFolder(Guid? id, string name)
    {
        CurrentFolderId = id;
        CurrentFolderName = name;
        CurrentFolderChanged?.Invoke();
    }

    public void GoToRootFolder()
    {
        SetCurrentFolder(null, null);
    }

    public SecureFolderItem GetSecureFolderItemById(Guid id)
    {
        // Returns null when no item has the id.
        return Manifest.Items.FirstOrDefault(i => i.Id == id);
    }

    public IEnumerable<EntityModel> GetFolders(Guid? folderId)
    {
        // Only the direct child folders of folderId are returned, sorted by name with the default
        // string comparison.
        return Manifest.Items.Where(i => i.IsFolder && i.RootFolderId == folderId)
            .OrderBy(i => i.Name)
            .Select(i => new EntityModel(i.Id, i.Name, true, i.RootFolderId))
            .ToList();
    }

    public ObservableCollection<SecureFolderItemViewModel> GetItems(ColumnType orderColumn, bool asc)
    {
        // This lists every item in every folder, for example for search.
        return ToViewModels(Manifest.Items.ToList(), orderColumn, asc);
    }

    public ObservableCollection<SecureFolderItemViewModel> GetItems(ColumnType orderColumn, bool asc, Guid? currentFolderId)
    {
        return ToViewModels(Manifest.Items.Where(i => i.RootFolderId == currentFolderId).ToList(), orderColumn, asc);
    }

    private ObservableCollection<SecureFolderItemViewModel> ToViewModels(List<SecureFolderItem> items, ColumnType orderColumn, bool asc)
    {
        // Folders come first; within each group the chosen column decides.
        Func<SecureFolderItem, object> key = orderColumn switch
        {
            ColumnType.CreatedDate => i => GetCreatedDate(i),
            ColumnType.FileSize => i => i.Size,
            _ => i => i.Name.ToLowerInvariant()
        };
        // Sorting by IsFolder in descending order puts folders first. By name ascending, [b.txt,
        // folder A, a.txt] becomes folder A, a.txt, b.txt, because names are compared in lower
        // case.
        var grouped = items.OrderByDescending(i => i.IsFolder);
        var ordered = asc ? grouped.ThenBy(key) : grouped.ThenByDescending(key);

        // Image sources belong to the UI thread.
        return Application.Current.Dispatcher.Invoke(() =>
            new ObservableCollection<SecureFolderItemViewModel>(ordered.Select(ToViewModel).ToList()));
    }

    /// <summary>
    /// Folders and files with no archive on disk get DateTime.MinValue. They sort as oldest, and
    /// ToViewModel shows them as an empty string.
    /// </summary>
    private DateTime GetCreatedDate(SecureFolderItem item)
    {
        var path = _fileService.GetArchivedItemUrl(item);
        return !item.IsFolder && File.Exists(path) ? File.GetCreationTime(path) : DateTime.MinValue;
    }

    private SecureFolderItemViewModel ToViewModel(SecureFolderItem item)
    {
        var created = GetCreatedDate(item);
        return new SecureFolderItemViewModel
        {
            Id = item.Id,
            Name = item.Name,
            IsFolder = item.IsFolder,
            FolderId = item.RootFolderId,
            Size = _fileService.GetSizeDisplayValue(item),
            CreatedDate = created == DateTime.MinValue ? "" : created.ToString("g"),
            Image = item.IsFolder
                ? DefaultIcons.FolderSmall.ImageSourceFromBitmap()
                : _iconStore.GetFileAssociatedIcon(item.Name).ImageSourceFromBitmap()
        };
    }

    /// <summary>
    /// Builds the folder tree depth-first from parent id id. Level is the nesting depth: with
    /// folder A holding B, A gets Level 0 and B gets Level 1 with FolderId set to A.
    /// </summary>
    public IEnumerable<NavFolderModel> GetFolderTree(Guid? id = null, Guid? currentFolderId = null, int level = 0)
    {
        var tree = new List<NavFolderModel>();
        foreach (var folder in Manifest.Items.Where(i => i.IsFolder && i.RootFolderId == id).OrderBy(i => i.Name))
        {
            var node = new NavFolderModel { Id = folder.Id, Name = folder.Name, FolderId = id, Level = level };
            // Children are built before ExpandIfIncludes runs, so the node can check
            // currentFolderId against its whole subtree.
            node.NavFolders = new ObservableCollection<NavFolderModel>(GetFolderTree(folder.Id, currentFolderId, level + 1));
            node.ExpandIfIncludes(currentFolderId);
            tree.Add(node);
        }
        return tree;
    }

    public string GetParentName(SecureFolderItemViewModel item)
    {
        // Returns an empty string for root items and for parents that are no longer in the
        // manifest.
        return item.FolderId == null ? "" : GetSecureFolderItemById(item.FolderId.Value)?.Name ?? "";
    }

    public IEnumerable<EntityModel> GetParents(EntityModel item)
    {
        // From the root down to the item's own folder.
        var parents = new List<EntityModel>();
        // The manifest's parent id takes precedence; item.FolderId is used only when the item
        // itself is not in the manifest.
        var parentId = GetSecureFolderItemById(item.Id)?.RootFolderId ?? item.FolderId;
        while (parentId != null)
        {
            var parent = GetSecureFolderItemById(parentId.Value);
            if (parent == null)
                break;
            // Each parent is inserted at the front, so for C inside B inside A the list becomes
            // [A, B].
            parents.Insert(0, new EntityModel(parent.Id, parent.Name, true, parent.RootFolderId));
            parentId = parent.RootFolderId;
        }
        return parents;
    }

    public bool CheckIfItemWithNameExists(string name, bool isFolder)
    {
        // Checks against the folder being viewed.
        return CheckIfItemWithNameExists(name, isFolder, CurrentFolderId);
    }

    public bool CheckIfItemWithNameExists(string name, bool isFolder, Guid? parentFolder)
    {
        return FindItemByName(name, isFolder, parentFolder) != null;
    }

    private SecureFolderItem? FindItemByName(string name, bool isFolder, Guid? parentFolder)
    {
        // Names match ordinally and ignore case, within one parent and one item type only. So
        // "Docs" and "docs" clash for two files, but a folder "Docs" and a file "docs" can sit
        // side by side.
        return Manifest.Items.FirstOrDefault(i => i.IsFolder == isFolder && i.RootFolderId == parentFolder &&
                                                  string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public string CheckFolderName(string name, Guid? parentFolderId = null)
    {
        var error = _fileService.ValidateItemName(name, true);
        // The duplicate check runs only when the name is valid, and it uses the trimmed name.
        // Otherwise ValidateItemName's result is returned unchanged.
        if (string.IsNullOrEmpty(error) && CheckIfItemWithNameExists(name.Trim(), true, parentFolderId))
        {
            return _localizationFactory.GetItemAlreadyExists(true);
        }
        return error;
    }

    #endregion

    #region Create, rename, move, delete

    public async Task CreateFolder(string name)
    {
        await CreateFolder(name, CurrentFolderId);
    }

    private async Task<SecureFolderItem> CreateFolder(string name, Guid? parentId)
    {
        if (CheckIfItemWithNameExists(name, true, parentId))
            throw new ItemAlreadyExistsException();

        var folder = new SecureFolderItem { Id = Guid.NewGuid(), Name = name, IsFolder = true, RootFolderId = parentId };
        // The folder is saved before FoldersAdded is raised, so listeners see a folder that is
        // already stored.
        Manifest.Items.Add(folder);
        await SaveManifest();
        FoldersAdded?.Invoke(new[] { folder });
        return folder;
    }

    public async Task RenameItem(SecureFolderItemViewModel item, string name)
    {
        var secureFolderItem = GetSecureFolderItemById(item.Id);
        // The new name is checked only among items of the same type in the item's own parent.
        if (CheckIfItemWithNameExists(name, secureFolderItem.IsFolder, secureFolderItem.RootFolderId))
            throw new ItemAlreadyExistsException();

        secureFolderItem.Name = name;
        // The view model is updated directly so the row changes before the reload that
        // ItemsChanged triggers.
        item.Name = name;
        await SaveManifest();
        if (secureFolderItem.IsFolder)
        {
            FolderRenamed?.Invoke(secureFolderItem);
        }
        ItemsChanged?.Invoke();
    }

    public bool CanMoveItems(Guid[] ids, Guid? targetFolderId)
    {
        // A null or empty id list is refused. The move is all or nothing: one item that cannot
        // move blocks the whole batch.
        return ids != null && ids.Length > 0 && ids.All(id => CanMoveItem(id, targetFolderId));
    }

    public bool CanMoveItem(Guid id, Guid? targetFolderId)
    {
        var item = GetSecureFolderItemById(id);
        // An item that is missing or already in the target cannot move.
        if (item == null || item.RootFolderId == targetFolderId)
            return false;
        if (targetFolderId != null && GetSecureFolderItemById(targetFolderId.Value) == null)
            return false;
        // A folder can't go into itself or below itself.
        if (item.IsFolder && (targetFolderId == id || IsDescendant(targetFolderId, id)))
            return false;
        // A name clash in the target blocks the move, using the same case-insensitive rule as
        // FindItemByName.
        return !CheckIfItemWithNameExists(item.Name, item.IsFolder, targetFolderId);
    }

    private bool IsDescendant(Guid? folderId, Guid ancestorId)
    {
        // Walks up the parent chain from folderId. It returns true when a folder on the chain has
        // ancestorId as its parent. For A > B > C, IsDescendant(C, A) goes from C to B and finds
        // B's parent A. The case where the target is the folder itself is checked by the caller.
        while (folderId != null)
        {
            var folder = GetSecureFolderItemById(folderId.Value);
            if (folder == null)
                return false;
            if (folder.RootFolderId == ancestorId)
                return true;
            folderId = folder.RootFolderId;
        }
        return false;
    }

    public async Task<bool> MoveItems(Guid[] ids, Guid? targetFolderId)
    {
        if (!CanMoveItems(ids, targetFolderId))
        {
            // When validation fails, nothing is changed and a generic error is shown.
            _notificationService.Error(_localizationFactory.GetFailedToMoveErrorMessage(_localizationFactory.GetFilesAndFolders()));
            return false;
        }

        var items = MoveAll(ids, targetFolderId);
        await SaveManifest();
        NotifyMoved(items, targetFolderId);
        return true;
    }

    public bool MoveItems(Guid[] ids, Guid? targetFolderId, GetSecureFolderKeyResponse response)
    {
        if (!CanMoveItems(ids, targetFolderId))
            return false;

        var items = MoveAll(ids, targetFolderId);
        // The save is not awaited, so this overload returns before the manifest is written. It
        // also shows no error when validation fails.
        _ = SaveManifest(response.Data.GetKey());
        NotifyMoved(items, targetFolderId);
        return true;
    }

    private List<SecureFolderItem> MoveAll(Guid[] ids, Guid? targetFolderId)
    {
        // The ids have already passed CanMoveItems, so every lookup finds an item.
        var items = ids.Select(GetSecureFolderItemById).ToList();
        foreach (var item in items)
        {
            MoveItem(item, targetFolderId);
        }
        return items;
    }

    private void NotifyMoved(List<SecureFolderItem> items, Guid? targetFolderId)
    {
        if (items.Count == 1)
        {
            // A single item is named along with its target folder, which is an empty name for the
            // root. Batches get a message chosen by their mix of files and folders.
            var target = targetFolderId == null ? "" : GetSecureFolderItemById(targetFolderId.Value)?.Name ?? "";
            _notificationService.Success(_localizationFactory.GetItemMovedSuccessMessage(items[0].Name, target));
        }
        else if (items.All(i => i.IsFolder))
        {
            _notificationService.Success(_localizationFactory.GetFoldersMovedSuccessMessage());
        }
        else if (items.All(i => !i.IsFolder))
        {
            _notificationService.Success(_localizationFactory.GetFilesMovedSuccessMessage());
        }
        else
        {
            _notificationService.Success(_localizationFactory.GetFilesAndFoldersMovedSuccessMessage());
        }
    }

    public bool MoveItem(SecureFolderItem item, Guid? targetFolderId)
    {
        // No checks and no save happen here. Callers validate through CanMoveItem and write the
        // manifest themselves.
        item.RootFolderId = targetFolderId;
        ItemMoved?.Invoke(item.Id, targetFolderId, item.IsFolder);
        if (item.IsFolder)
        {
            // Moved folders are also announced through FoldersAdded, with their new RootFolderId
            // already set.
            FoldersAdded?.Invoke(new[] { item });
        }
        return true;
    }

    public void CreateFolderAndMoveItems(Guid[] ids, string folderName)
    {
        _ = Task.Run(async () =>
        {
            try
            {
                // The new folder goes into the first item's parent, or into the current folder
                // when that item is not found. An empty id array throws here and ends as the
                // folder-not-created error.
                var parentId = GetSecureFolderItemById(ids[0])?.RootFolderId ?? CurrentFolderId;
                var folder = await CreateFolder(folderName, parentId);
                // If the move fails validation, the new folder stays, and MoveItems shows its own
                // error.
                await MoveItems(ids, folder.Id);
                ItemsChanged?.Invoke();
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
                _notificationService.Error(_localizationFactory.GetFolderNotCreatedErrorMessage(folderName));
            }
        });
    }

    public async Task<bool> DeleteItem(Guid id)
    {
        var item = GetSecureFolderItemById(id);
        if (item == null)
            return false;

        var deletedFolders = new List<SecureFolderItem>();
        // Deleted folders are collected children first. For A holding B, the list is [B, A].
        DeleteWithContents(item, deletedFolders);
        await SaveManifest();
        AfterDelete(deletedFolders);
        return true;
    }

    public async Task DeleteItems(List<SecureFolderItem> items)
    {
        var deletedFolders = new List<SecureFolderItem>();
        foreach (var item in items)
        {
            DeleteWithContents(item, deletedFolders);
        }
        await SaveManifest();
        AfterDelete(deletedFolders);
    }

    public Task DeleteItems(IEnumerable<EntityModel> items)
    {
        return DeleteItems(items.Select(i => GetSecureFolderItemById(i.Id)).Where(i => i != null).ToList());
    }

    private void DeleteWithContents(SecureFolderItem item, List<SecureFolderItem> deletedFolders)
    {
        if (item.IsFolder)
        {
            // ToList is needed because the recursion removes entries from Manifest.Items while the
            // loop runs.
            foreach (var child in Manifest.Items.Where(i => i.RootFolderId == item.Id).ToList())
            {
                DeleteWithContents(child, deletedFolders);
            }
            Manifest.Items.Remove(item);
            deletedFolders.Add(item);
            return;
        }
        // Removes the archive, the manifest entry and the remote copy.
        _secureFolderService.DeleteFile(item);
    }

    private void AfterDelete(List<SecureFolderItem> deletedFolders)
    {
        if (deletedFolders.Count > 0)
        {
            FoldersDeleted?.Invoke(deletedFolders);
        }
        // The size comes from the service's local count, so it is up to date without a server
        // call.
        StoreSizeChanged?.Invoke(_secureFolderService.GetUsedStorageSize());
    }

    #endregion

    #region Import

    public bool CheckIfCanUploadItem(ItemInfo item)
    {
        var consumption = _secureFolderService.GetStorageConsumption();
        // Uses the cached consumption. Reaching the exact capacity is allowed: a size of 90 plus a
        // length of 10 passes against a capacity of 100.
        return consumption.Size + item.Length <= consumption.Capacity;
    }

    public bool CheckIfCanUploadItems(string[] items)
    {
        var consumption = _secureFolderService.GetStorageConsumption();
        // Paths that are folders are measured as folders through ItemInfo.Length.
        long length = items.Sum(path => new ItemInfo { Path = path, IsFolder = Directory.Exists(path) }.Length);
        return consumption.Size + length <= consumption.Capacity;
    }

    public async Task<SecureFolderItemViewModel> ImportFile(ItemInfo itemInfo)
    {
        if (CheckIfItemWithNameExists(itemInfo.Name, false, itemInfo.TargetFolderId))
        {
            // The duplicate is announced before the exception, so the ImportItems catch only has
            // to swallow it.
            DuplicateFileImported?.Invoke(itemInfo);
            throw new ItemAlreadyExistsException();
        }
        return await ArchiveAndAdd(itemInfo);
    }

    public async Task<SecureFolderItemViewModel> ReplaceFile(ItemInfo itemInfo)
    {
        var existing = FindItemByName(itemInfo.Name, false, itemInfo.TargetFolderId);
        // The new copy is archived and saved first. If that throws, the old copy is not touched.
        var result = await ArchiveAndAdd(itemInfo);
        if (existing != null)
        {
            // The old copy goes only once the new one is stored.
            _secureFolderService.DeleteFile(existing);
            // This second save stores the manifest without the old entry.
            await SaveManifest();
        }
        return result;
    }

    private async Task<SecureFolderItemViewModel> ArchiveAndAdd(ItemInfo itemInfo)
    {
        // One key is used for the archive, the save and the background backup.
        var key = (await _phoneService.GetSecureFolderKey()).Data.GetKey();
        var progress = new ItemProcessingProgressModel(itemInfo.Name, false, itemInfo.Path);
        StartUpload(progress);
        try
        {
            var item = await _secureFolderService.ArchiveFile(itemInfo, progress, key);
            Manifest.Items.Add(item);
            await SaveManifest(key);
            progress.SetProgressState(ProgressState.Completed);
            StoreSizeChanged?.Invoke(_secureFolderService.GetUsedStorageSize());
            if (_backupService.GetBackupStatus())
            {
                _ = BackupAndSave(new[] { item }, key);
            }
            // The cloud upload has only been started, so the view model can come back before the
            // backup finishes.
            return Application.Current.Dispatcher.Invoke(() => ToViewModel(item));
        }
        catch (OperationCanceledException)
        {
            // A cancelled import is rethrown without being marked Failed.
            throw;
        }
        catch
        {
            progress.SetProgressState(ProgressState.Failed);
            throw;
        }
    }

    private void StartUpload(ItemProcessingProgressModel progress)
    {
        lock (_uploads) _uploads.Add(progress);
        ItemUploadStarted?.Invoke(progress);
    }

    private async Task BackupAndSave(IEnumerable<SecureFolderItem> items, byte[] key)
    {
        foreach (var item in items)
        {
            await BackupItem(item);
        }
        await SaveManifest(key);
    }

    public async IAsyncEnumerable<SecureFolderItem> ImportFiles(string[] fileNames)
    {
        // One key is fetched for the whole batch. Duplicates, cancelled files and failed files are
        // skipped, and the loop goes on with the next one.
        var key = (await _phoneService.GetSecureFolderKey()).Data.GetKey();
        var added = new List<SecureFolderItem>();
        foreach (var fileName in fileNames)
        {
            var info = new ItemInfo { Name = Path.GetFileName(fileName), Path = fileName, TargetFolderId = CurrentFolderId };
            if (CheckIfItemWithNameExists(info.Name, false, info.TargetFolderId))
            {
                DuplicateFileImported?.Invoke(info);
                continue;
            }

            var progress = new ItemProcessingProgressModel(info.Name, false, info.Path);
            StartUpload(progress);
            SecureFolderItem item;
            try
            {
                item = await _secureFolderService.ArchiveFile(info, progress, key);
            }
            catch (OperationCanceledException)
            {
                continue;
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
                progress.SetProgressState(ProgressState.Failed);
                _notificationService.Error(_localizationFactory.GetFailedToUploadErrorMessage(info.Name));
                continue;
            }
            Manifest.Items.Add(item);
            await SaveManifest(key);
            progress.SetProgressState(ProgressState.Completed);
            added.Add(item);
            // Each item is yielded only after it is saved, so the consumer sees it already stored.
            yield return item;
        }

        // This runs only when the enumeration is finished. If the consumer stops early, the size
        // event and the backup do not run.
        StoreSizeChanged?.Invoke(_secureFolderService.GetUsedStorageSize());
        if (_backupService.GetBackupStatus() && added.Count > 0)
        {
            _ = BackupAndSave(added, key);
        }
    }

    public Task<List<SecureFolderItem>> ImportFolder(ItemInfo itemInfo)
    {
        // The method is not async, so a duplicate throws at call time rather than inside a
        // returned task.
        if (CheckIfItemWithNameExists(itemInfo.Name, true, itemInfo.TargetFolderId))
        {
            DuplicateFolderImported?.Invoke(itemInfo);
            throw new ItemAlreadyExistsException();
        }
        return ArchiveFolder(itemInfo);
    }

    public async Task<List<SecureFolderItem>> ReplaceFolder(ItemInfo itemInfo)
    {
        var existing = FindItemByName(itemInfo.Name, true, itemInfo.TargetFolderId);
        if (existing != null)
        {
            var deletedFolders = new List<SecureFolderItem>();
            // The old tree is removed here without a save of its own. The save in ArchiveFolder
            // writes the whole manifest, so the removal is stored with the new folders.
            DeleteWithContents(existing, deletedFolders);
            AfterDelete(deletedFolders);
        }
        return await ArchiveFolder(itemInfo);
    }

    /// <summary>
    /// Queues the whole tree, adds its folders, then archives the files under one progress entry.
    /// Returns every item added.
    /// </summary>
    private async Task<List<SecureFolderItem>> ArchiveFolder(ItemInfo itemInfo)
    {
        var key = (await _phoneService.GetSecureFolderKey()).Data.GetKey();
        // Returns the folders and files to create and the total length, which becomes the size of
        // the single progress entry.
        var (folders, files, length) = await _secureFolderService.GenerateUploadQueue(itemInfo, key, Guid.NewGuid(), itemInfo.TargetFolderId);
        var progress = new ItemProcessingProgressModel(itemInfo.Name, true, itemInfo.Path, length);
        StartUpload(progress);

        // All folders are added and saved before any file, so every file's parent already exists
        // in the manifest.
        var added = _secureFolderService.ArchiveFolders(folders);
        Manifest.Items.AddRange(added);
        await SaveManifest(key);
        FoldersAdded?.Invoke(added);

        var filesProgress = new ItemsProcessingProgressModel(progress);
        var addedFiles = new List<SecureFolderItem>();
        try
        {
            await foreach (var file in _secureFolderService.ArchiveFiles(files, filesProgress, key, true))
            {
                // The shared progress model is reset for each file as it finishes.
                filesProgress.ResetProgress();
                Manifest.Items.Add(file);
                addedFiles.Add(file);
                // Saved as each file lands, so an interrupted import keeps what finished.
                await SaveManifest(key);
            }
            // This is reached only if the whole stream completes. After a cancel the entry is
            // never marked Completed.
            progress.SetProgressState(ProgressState.Completed);
        }
        catch (OperationCanceledException)
        {
            // The files archived before the cancel stay.
        }
        finally
        {
            // The finally block also runs when an error other than cancel escapes. In that case
            // the files are merged and the events raised, the error then propagates, and the
            // backup below is skipped.
            added.AddRange(addedFiles);
            StoreSizeChanged?.Invoke(_secureFolderService.GetUsedStorageSize());
            ItemsChanged?.Invoke();
        }

        if (_backupService.GetBackupStatus() && addedFiles.Count > 0)
        {
            _ = BackupAndSave(addedFiles, key);
        }
        return added;
    }

    public void ImportItems(string[] itemNames, Guid? targetFolderId)
    {
        _ = Task.Run(async () =>
        {
            // Paths are imported one after another on a thread pool thread. Each path counts as a
            // folder when a directory exists there. One failed path is reported and the loop goes
            // on.
            foreach (var path in itemNames)
            {
                var info = new ItemInfo
                {
                    Name = Path.GetFileName(path),
                    Path = path,
                    IsFolder = Directory.Exists(path),
                    TargetFolderId = targetFolderId
                };
                try
                {
                    if (info.IsFolder)
                        await ImportFolder(info);
                    else
                        await ImportFile(info);
                }
                catch (OperationCanceledException)
                {
                }
                catch (ItemAlreadyExistsException)
                {
                    // Reported through the duplicate events.
                }
                catch (Exception ex)
                {
                    _logger.Log(ex);
                    _notificationService.Error(_localizationFactory.GetFailedToUploadErrorMessage(info.Name));
                }
            }
            // Listeners reload once, after all paths are done.
            ItemsChanged?.Invoke();
        });
    }

    #endregion

    #region Open and export

    public void OpenFile(Guid id)
    {
        // The item is looked up before the background task starts, so a missing id returns without
        // asking the phone.
        var item = GetSecureFolderItemById(id);
        if (item == null)
            return;

        _ = Task.Run(async () =>
        {
            try
            {
                // The phone request asks for a silent key when the OpenFileSilent setting is on.
                var response = await _phoneService.GetSecureFolderKey(_messageRequestFactory.CreateOpenFileRequest(), Settings.Default.OpenFileSilent);
                await _secureFolderService.OpenFile(item, response.Data.GetKey());
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
                _notificationService.Error(_localizationFactory.GetFailedToOpenItemErrorMessage(item.Name));
            }
        });
    }

    public async Task<bool> ExportItem(Guid id, string exportPath)
    {
        var item = GetSecureFolderItemById(id);
        if (item == null)
            return false;

        try
        {
            // The phone request depends on whether the item is a folder or a file. Any failure
            // after this shows the generic download error.
            var request = item.IsFolder ? _messageRequestFactory.CreateExportFolderRequest() : _messageRequestFactory.CreateExportFileRequest();
            var response = await _phoneService.GetSecureFolderKey(request, Settings.Default.DownloadFileSilent);
            return await ExportItem(id, exportPath, response.Data.GetKey());
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
            _notificationService.Error(_localizationFactory.GetDownloadFailedErrorMessage());
            return false;
        }
    }

    public async Task<bool> ExportItem(Guid id, string exportPath, byte[] key)
    {
        var item = GetSecureFolderItemById(id);
        // Returns false with no notice when the item is missing or when Export has opened the
        // folder-clash modal instead. Exceptions reach the caller.
        if (item == null || !await Export(item, exportPath, key))
            return false;

        _notificationService.Success(_localizationFactory.GetItemDownloadedSuccessMessage(item.Name));
        return true;
    }

    public async Task<bool> ExportItems(Guid[] ids, string exportPath, byte[] key)
    {
        // Ids with no item are dropped. The loop stops at the first export that returns false,
        // with no notice, because the modal handles that case.
        var items = ids.Select(GetSecureFolderItemById).Where(i => i != null).ToList();
        try
        {
            foreach (var item in items)
            {
                if (!await Export(item, exportPath, key))
                    return false;
            }
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
            _notificationService.Error(_localizationFactory.GetDownloadFailedErrorMessage());
            return false;
        }

        if (items.All(i => i.IsFolder))
            _notificationService.Success(_localizationFactory.GetFoldersDownloadedSuccessMessage());
        else if (items.All(i => !i.IsFolder))
            _notificationService.Success(_localizationFactory.GetFilesDownloadedSuccessMessage());
        else
            _notificationService.Success(_localizationFactory.GetFilesAndFoldersDownloadedSuccessMessage());
        return true;
    }

    /// <summary>
    /// A file is written under a free name; a folder that already exists at the target asks
    /// through the export-and-replace modal and returns false.
    /// </summary>
    private async Task<bool> Export(SecureFolderItem item, string exportPath, byte[] key)
    {
        if (!item.IsFolder)
        {
            await _secureFolderService.UnArchiveFile(item, key, exportPath, true);
            return true;
        }

        // A folder is exported as a directory with the item's name directly under exportPath.
        var folderPath = Path.Combine(exportPath, item.Name);
        if (Directory.Exists(folderPath))
        {
            Application.Current.Dispatcher.Invoke(() => _modalService.OpenDuplicateFolderExportedModal(item, exportPath, key));
            return false;
        }

        Directory.CreateDirectory(folderPath);
        foreach (var child in Manifest.Items.Where(i => i.RootFolderId == item.Id).ToList())
        {
            // The child's result is not checked. A nested folder that already exists opens its own
            // modal, and the loop goes on with the other children.
            await Export(child, folderPath, key);
        }
        return true;
    }

    #endregion
}
