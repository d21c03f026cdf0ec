/*
 * Contract for the store behind the secure folder: it holds the manifest, the current folder, the
 * list of used cloud storages and the unlocked flag, and offers operations to unlock and lock,
 * browse, search, import, replace, export, delete, move and rename items, and to turn cloud backup
 * on or off. Besides returned results, it declares events for unlocking, locking, folder and item
 * changes, store size and uploads that listeners can subscribe to. Because it extends IDisposable,
 * whoever owns an instance must dispose it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Net.Http;
using System.Threading.Tasks;
using CloudStoragePlugin;
using Domain.Models;
using L8P8Data.Models;
using AlvoNor.Bluetooth;
using AlvoNor.Helpers;
using AlvoNor.Infrastructure.Types;
using AlvoNor.Models;
using AlvoNor.Services;
using AlvoNor.ViewModels;
using AlvoNor.ViewModels.ModalViewModels;
using BrariZo;
using BrariZo.Exceptions;
using BrariZo.Extensions;
using BrariZo.Models;
using BrariZo.Models.ResponseModels;
using BrariZo.Models.UserDeviceResponseModels;

namespace AlvoNor.Stores;
internal interface ISecureFolderStore : IDisposable
{
    public event Action SecureFolderUnlocked;
    public event Action SecureFolderUnlockingFinished;
    public event Action<bool> SecureFolderLocked;
    public event Action CurrentFolderChanged;
    public event Action<string> Searched;

    /// <summary>
    /// Manifest, UsedCloudStorages, CurrentFolderId, CurrentFolderName and Unlocked all have public
    /// setters, so any holder of the interface can change the store's state directly.
    /// </summary>
    SecureFolderManifest Manifest { get; set; }
    List<string> UsedCloudStorages { get; set; }
    Guid? CurrentFolderId { get; set; }
    String CurrentFolderName { get; set; }
    bool Unlocked { get; set; }
    public event Action<IEnumerable<SecureFolderItem>> FoldersDeleted;
    public event Action<IEnumerable<SecureFolderItem>> FoldersAdded;
    public event Action<SecureFolderItem> FolderRenamed;

    public event Action BrokenFileFound;

    public event Action ItemsChanged;

    public event Action<long> StoreSizeChanged;

    public event Action StoreSizeUncertainChanged;

    public event Action<Guid?, Guid?, bool> ItemMoved;

    public event Action<ItemInfo> DuplicateFileImported;

    public event Action<ItemInfo> DuplicateFolderImported;

    public event Action<ItemProcessingProgressModel> ItemUploadStarted;

    public event Action<ItemProcessingProgressModel> ItemBackupUploadStarted;
    void CancelAllUploads();
    Task SyncWithCloud(byte[] key);
    void UpdateStorageConsumption();
    Task CheckIfLocalAppDataFolderAndStoreCreated(bool firstTime = true);
    void TurnOffBackup();
    Task TurnOnBackup(string cloudStorageName);
    void ForceUpdateItems();

    bool HasUploadingProcess();
    bool HasBackupProcess();

    /// <summary>
    /// UnlockManifest returns void and reports failure through the onError callback, whereas
    /// ForceUnlockManifest returns a Task that callers can await.
    /// </summary>
    void UnlockManifest(Action<Exception> onError);
    Task ForceUnlockManifest();
    void LockManifest(bool timedOut = false);
    void Search(string value);
    Task InitUsedCloudStorages();
    IEnumerable<EntityModel> GetFolders(Guid? folderId);
    /// <summary>
    /// The first GetItems overload takes no folder id, unlike the second; both return an
    /// ObservableCollection, so a bound list reacts to later additions and removals.
    /// </summary>
    ObservableCollection<SecureFolderItemViewModel> GetItems(ColumnType orderColumn,
        bool asc);
    ObservableCollection<SecureFolderItemViewModel> GetItems(ColumnType orderColumn,
        bool asc, Guid? currentFolderId);
    /// <summary>
    /// All three parameters have defaults, so GetFolderTree() can be called with no arguments;
    /// level starts at 0.
    /// </summary>
    IEnumerable<NavFolderModel> GetFolderTree(Guid? id = null, Guid? currentFolderId = null, int level = 0);
    bool CheckIfItemWithNameExists(string name, bool isFolder);
    bool CheckIfItemWithNameExists(string name,bool isFolder, Guid? parentFolder);
    Task CreateFolder(string name);
    Task RenameItem(SecureFolderItemViewModel item, string name);
    Task<List<SecureFolderItem>> ReplaceFolder(ItemInfo itemInfo);
    Task<List<SecureFolderItem>> ImportFolder(ItemInfo itemInfo);
    /// <summary>
    /// ImportFiles returns IAsyncEnumerable, so callers consume it with await foreach and get each
    /// SecureFolderItem as it is produced rather than one list at the end.
    /// </summary>
    IAsyncEnumerable<SecureFolderItem> ImportFiles(string[] fileNames);
    Task<SecureFolderItemViewModel> ReplaceFile(ItemInfo itemInfo);
    Task<SecureFolderItemViewModel> ImportFile(ItemInfo itemInfo);
    void ImportItems(string[] itemNames, Guid? targetFolderId);
    SecureFolderItem GetSecureFolderItemById(Guid id);
    /// <summary>
    /// ExportItem comes with and without a key; ExportItems only takes a key.
    /// </summary>
    Task<bool> ExportItem(Guid id, string exportPath);
    Task<bool> ExportItem(Guid id, string exportPath,byte[] key);
    Task<bool> ExportItems(Guid[] ids,string exportPath,byte[] key);
    Task<bool> DeleteItem(Guid id);
    Task DeleteItems(List<SecureFolderItem> items);
    bool CanMoveItems(Guid[] ids, Guid? targetFolderId);
    bool CanMoveItem(Guid id,Guid? targetFolderId);
    /// <summary>
    /// MoveItems has an awaitable form and a synchronous form that also takes a
    /// GetSecureFolderKeyResponse.
    /// </summary>
    Task<bool> MoveItems(Guid[] ids, Guid? targetFolderId);
    bool MoveItems(Guid[] ids, Guid? targetFolderId,GetSecureFolderKeyResponse response );
    bool MoveItem(SecureFolderItem item, Guid? targetFolderId);
    void OpenFile(Guid id);
    Task DeleteItems(IEnumerable<EntityModel> items);
    void CancelAllTasks();
    void SetCurrentFolder(Guid? id, String name);
    void GoToRootFolder();
    Task EnableAndRestoreBackup();
    Task EnableBackup(byte[] key, string cloudStorageName);
    Task DisableBackup();
    Task DisableBackupForce();
    string GetParentName(SecureFolderItemViewModel item);
    IEnumerable<EntityModel> GetParents(EntityModel item);
    void CreateFolderAndMoveItems(Guid[] ids, string folderName);
    /// <summary>
    /// CheckFolderName returns a string rather than a bool; parentFolderId defaults to null.
    /// </summary>
    string CheckFolderName(string name, Guid? parentFolderId = null);
    bool CheckIfCanUploadItem(ItemInfo item);
    bool CheckIfCanUploadItems(string[] items);
    Task UpdateSettingsInBackup();
}
