/*
 * Backs the main screen while the safe is open. The constructor stores its services and subscribes
 * to store, backup, tutorial and activity events, then builds the folder tree, opens the secure
 * folder view and starts the inactivity timer, in that order. Upload and backup starts are added
 * to the Imports and Backups lists, and folder changes rebuild the tree, all through the UI
 * dispatcher. Inactivity opens a countdown, and each later timeout tick lowers it until a forced
 * lock runs. Lock and logout first check for running work and open a warning modal instead.
 * Dispose removes every handler, stops the timer and drops the main screen.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Domain.Models;
using AlvoNor.Commands;
using AlvoNor.Commands.ItemCommands;
using AlvoNor.Interfaces;
using AlvoNor.Models;
using AlvoNor.Properties;
using AlvoNor.Services;
using AlvoNor.Stores;
using AlvoNor.ViewModels.ModalViewModels;
using BrariZo.Models;
using BrariZo.Services;

namespace AlvoNor.ViewModels.AppStateViewModels;

/// <summary>
/// State of an unlocked app: the main screen (secure folder, search, settings), the modal on top,
/// the folder tree, import and backup progress, Safe Sync, lock and logout, and the
/// inactivity lock countdown.
/// </summary>
internal class UnlockedStateViewModel : ViewModelBase
{
    private readonly IMainNavigationStore _mainNavigationStore;
    private readonly IModalStack _modalStack;
    private readonly IModalService _modalService;
    private readonly ISecureFolderStore _secureFolderStore;
    private readonly ISecureFolderService _secureFolderService;
    private readonly IBackupService _backupService;
    private readonly ITutorialFlagStore _tutorialFlagStore;
    private readonly ActivityWatcher _activityWatcher;
    private readonly IFileWatcherStore _fileWatcherStore;
    private readonly ForceLockCommand _forceLockCommand;
    private readonly INavigateCommand<SearchResultViewModel, IMainNavigationStore> _navigateSearchCommand;
    /// <summary>
    /// Starts empty so the tree binding has a value before the first UpdateFolderTree call replaces
    /// it.
    /// </summary>
    private IEnumerable<NavFolderModel> _folderTree = [];
    private long _storeSize;
    private bool _isLockTimerOpen;
    /// <summary>
    /// Counts down from the inactivity setting and is lowered once per InactivityTimeout event.
    /// </summary>
    private int _lockTimeLeft;
    private ICommand? _search;
    private ICommand? _lock;
    private ICommand? _openLogoutModal;
    private ICommand? _toggleSafeSync;
    private ICommand? _cancelAllUploads;
    private ICommand? _clearImports;
    private ICommand? _clearBackups;
    private ICommand? _cancelLockTimer;
    private ICommand? _closeLockTutorial;
    private ICommand? _closeSafeSyncTutorial;

    public UnlockedStateViewModel(IMainNavigationStore mainNavigationStore, IModalStack modalStack, IModalService modalService,
        ISecureFolderStore secureFolderStore, ISecureFolderService secureFolderService, IBackupService backupService,
        ITutorialFlagStore tutorialFlagStore, ActivityWatcher activityWatcher, IFileWatcherStore fileWatcherStore,
        ForceLockCommand forceLockCommand, IOpenItemCommand openItemCommand,
        INavigateCommand<SecureFolderViewModel, IMainNavigationStore> navigateSecureFolderCommand,
        INavigateCommand<SearchResultViewModel, IMainNavigationStore> navigateSearchCommand,
        INavigateCommand<SettingsViewModel, IMainNavigationStore> navigateSettingsCommand)
    {
        _mainNavigationStore = mainNavigationStore;
        _modalStack = modalStack;
        _modalService = modalService;
        _secureFolderStore = secureFolderStore;
        _secureFolderService = secureFolderService;
        _backupService = backupService;
        _tutorialFlagStore = tutorialFlagStore;
        _activityWatcher = activityWatcher;
        _fileWatcherStore = fileWatcherStore;
        _forceLockCommand = forceLockCommand;
        _navigateSearchCommand = navigateSearchCommand;
        OpenItem = openItemCommand;
        NavigateSecureFolderCommand = navigateSecureFolderCommand;
        NavigateSettingsCommand = navigateSettingsCommand;

        // Every handler added here is removed in Dispose.
        _mainNavigationStore.CurrentViewModelChanged += OnCurrentViewModelChanged;
        _modalStack.CurrentModalChanged += OnCurrentModalChanged;
        // The upload, folder and modal handlers below go through Application.Current.Dispatcher,
        // so the bound collections and properties are changed on the UI thread.
        _secureFolderStore.ItemUploadStarted += OnItemUploadStarted;
        _secureFolderStore.ItemBackupUploadStarted += OnItemBackupUploadStarted;
        _secureFolderStore.FoldersAdded += OnFoldersChanged;
        _secureFolderStore.FoldersDeleted += OnFoldersChanged;
        _secureFolderStore.FolderRenamed += OnFolderRenamed;
        _secureFolderStore.CurrentFolderChanged += UpdateFolderTree;
        _secureFolderStore.SecureFolderUnlockingFinished += OnUnlockingFinished;
        _secureFolderStore.BrokenFileFound += OnBrokenFileFound;
        _secureFolderStore.StoreSizeChanged += OnStoreSizeChanged;
        _backupService.BackupStatusChanged += OnBackupStatusChanged;
        _tutorialFlagStore.OnPropertyChanged += OnTutorialFlagChanged;
        _activityWatcher.Inactivity += OnInactivity;
        _activityWatcher.InactivityTimeout += OnInactivityTimeout;

        // The tree is built before the first navigation, and the timer is reset last, so the
        // inactivity count starts only once the main screen is set up.
        UpdateFolderTree();
        NavigateSecureFolderCommand.Execute(null);
        _activityWatcher.ResetTimer();
    }

    public ViewModelBase CurrentViewModel => _mainNavigationStore.CurrentViewModel;
    public ModalViewModelBase CurrentModalViewModel => _modalStack.CurrentModal;

    public INavigateCommand<SecureFolderViewModel, IMainNavigationStore> NavigateSecureFolderCommand { get; }
    public INavigateCommand<SettingsViewModel, IMainNavigationStore> NavigateSettingsCommand { get; }

    /// <summary>Opens a folder of the tree (a NavFolderModel) in the secure folder view.</summary>
    public IOpenItemCommand OpenItem { get; }

    public ObservableCollection<ItemProcessingProgressModel> Imports { get; } = new();
    public ObservableCollection<ItemProcessingProgressModel> Backups { get; } = new();

    public IEnumerable<NavFolderModel> FolderTree
    {
        get => _folderTree;
        private set
        {
            _folderTree = value;
            OnPropertyChanged(nameof(FolderTree));
        }
    }

    public long StoreSize
    {
        get => _storeSize;
        private set
        {
            _storeSize = value;
            OnPropertyChanged(nameof(StoreSize));
        }
    }

    /// <summary>
    /// This is read from the backup service on every get, so it stays current only because
    /// OnBackupStatusChanged raises a change for it.
    /// </summary>
    public bool SafeSyncOn => _backupService.GetBackupStatus();

    public bool LockTutorialOpen => _tutorialFlagStore.LockTutorialOpen;
    public bool ToggleBackupTutorialOpen => _tutorialFlagStore.ToggleBackupTutorialOpen;

    public bool IsLockTimerOpen
    {
        get => _isLockTimerOpen;
        private set
        {
            _isLockTimerOpen = value;
            OnPropertyChanged(nameof(IsLockTimerOpen));
        }
    }

    /// <summary>Seconds left before the inactivity lock.</summary>
    public int LockTimeLeft
    {
        get => _lockTimeLeft;
        private set
        {
            _lockTimeLeft = value;
            OnPropertyChanged(nameof(LockTimeLeft));
        }
    }

    /// <summary>Searches the whole safe for the text given as parameter.</summary>
    public ICommand Search => _search ??= new RelayCommand(text =>
    {
        // A null or non-string parameter is treated as empty text.
        var value = text as string ?? "";
        // Empty or whitespace text ends a search by going back to the secure folder view rather
        // than querying the store.
        if (string.IsNullOrWhiteSpace(value))
        {
            NavigateSecureFolderCommand.Execute(null);
            return;
        }
        _navigateSearchCommand.Execute(null);
        _secureFolderStore.Search(value);
    });

    public ICommand Lock => _lock ??= new RelayCommand(_ =>
    {
        // The enum cast converts by underlying value, so ForceLockCase must have the same values
        // as CloseAppCase for BackupProcess, UploadProcess and FileEdit. The same holds for
        // ForceLogoutCase below.
        if (RunningWork() is { } work)
            _modalService.OpenForceLockModal((ForceLockCase)work);
        else
            _forceLockCommand.Execute(null);
    });

    public ICommand OpenLogoutModal => _openLogoutModal ??= new RelayCommand(_ =>
    {
        if (RunningWork() is { } work)
            _modalService.OpenForceLogoutModal((ForceLogoutCase)work);
        else
            _modalService.OpenLogoutModal();
    });

    /// <summary>
    /// The work a lock or logout would stop, checked as AppViewModel.CheckAndCloseApp does: backup
    /// over upload, upload over file edit; null when none runs.
    /// </summary>
    private CloseAppCase? RunningWork() =>
        _secureFolderStore.HasBackupProcess() ? CloseAppCase.BackupProcess
        : _secureFolderStore.HasUploadingProcess() ? CloseAppCase.UploadProcess
        : _fileWatcherStore.HasRunningProcess() ? CloseAppCase.FileEdit : null;

    public ICommand ToggleSafeSync => _toggleSafeSync ??= new RelayCommand(_ =>
    {
        // The current status decides which confirmation modal opens. The command itself does not
        // change the setting.
        if (SafeSyncOn)
            _modalService.OpenDisableSafeSyncModal();
        else
            _modalService.OpenEnableSafeSyncModal();
    });

    public ICommand CancelAllUploads => _cancelAllUploads ??= new RelayCommand(_ => _secureFolderStore.CancelAllUploads());

    /// <summary>
    /// Only items whose state is no longer Pending are removed, so running imports stay in the
    /// list.
    /// </summary>
    public ICommand ClearImports => _clearImports ??= new RelayCommand(_ => RemoveFinished(Imports));

    public ICommand ClearBackups => _clearBackups ??= new RelayCommand(_ => RemoveFinished(Backups));

    /// <summary>
    /// Dismissing the countdown counts as activity: the watcher is reset, so a full inactivity
    /// period must pass before the countdown opens again.
    /// </summary>
    public ICommand CancelLockTimer => _cancelLockTimer ??= new RelayCommand(_ =>
    {
        IsLockTimerOpen = false;
        _activityWatcher.ResetTimer();
    });

    public ICommand CloseLockTutorial => _closeLockTutorial ??= new RelayCommand(_ => _tutorialFlagStore.LockTutorialOpen = false);

    public ICommand CloseSafeSyncTutorial => _closeSafeSyncTutorial ??= new RelayCommand(_ => _tutorialFlagStore.ToggleBackupTutorialOpen = false);

    /// <summary>
    /// The ToList snapshot is needed because removing from the collection while the Where query
    /// still enumerates it would throw. For example, a list holding a Pending item and two items in
    /// other states is left with just the Pending item.
    /// </summary>
    private static void RemoveFinished(ObservableCollection<ItemProcessingProgressModel> list)
    {
        foreach (var item in list.Where(i => i.ProgressState != ProgressState.Pending).ToList())
        {
            list.Remove(item);
        }
    }

    private void OnInactivity()
    {
        // With a setting of 30, the countdown shows 30, and the 30th InactivityTimeout event
        // brings it to 0 and locks.
        LockTimeLeft = Settings.Default.InactivityTimeoutTime;
        IsLockTimerOpen = true;
    }

    private void OnInactivityTimeout()
    {
        LockTimeLeft--;
        // The check is greater than zero, so a setting of 0 or less still locks on the first tick,
        // at -1 or below, rather than counting forever.
        if (LockTimeLeft > 0)
            return;

        // The timer is stopped before locking so no further ticks lower the count or trigger a
        // second lock.
        _activityWatcher.StopTimer();
        IsLockTimerOpen = false;
        // The lock is marked as timed out for the locked screen.
        _forceLockCommand.Execute(true);
    }

    private void OnCurrentViewModelChanged() => OnPropertyChanged(nameof(CurrentViewModel));

    private void OnCurrentModalChanged() => OnPropertyChanged(nameof(CurrentModalViewModel));

    private void OnItemUploadStarted(ItemProcessingProgressModel progress) =>
        Application.Current.Dispatcher.Invoke(() => Imports.Add(progress));

    private void OnItemBackupUploadStarted(ItemProcessingProgressModel progress) =>
        Application.Current.Dispatcher.Invoke(() => Backups.Add(progress));

    private void OnFoldersChanged(IEnumerable<SecureFolderItem> folders) => UpdateFolderTree();

    private void OnFolderRenamed(SecureFolderItem folder) => UpdateFolderTree();

    private void UpdateFolderTree()
    {
        // ToList takes one snapshot of the store's tree for the current folder, so the binding
        // gets a fixed list and a new reference. The new reference raises FolderTree on every
        // rebuild.
        Application.Current.Dispatcher.Invoke(() =>
            FolderTree = _secureFolderStore.GetFolderTree(null, _secureFolderStore.CurrentFolderId).ToList());
    }

    private void OnUnlockingFinished()
    {
        // Uploads interrupted by a crash or a lock are reported once the safe is open.
        var queuedItems = _secureFolderService.GetQueuedItems();
        // The failed-uploads modal opens only when the service still has queued items. An empty
        // queue shows nothing.
        if (queuedItems.Count > 0)
        {
            Application.Current.Dispatcher.Invoke(() => _modalService.OpenFailedUploadFilesModal(queuedItems));
        }
    }

    private void OnBrokenFileFound()
    {
        // The tampered-files modal receives every non-folder item of the manifest, not only the
        // one that raised the event.
        Application.Current.Dispatcher.Invoke(() =>
            _modalService.OpenTamperedFilesModal(_secureFolderStore.Manifest.Items.Where(i => !i.IsFolder).ToList()));
    }

    private void OnStoreSizeChanged(long size) => StoreSize = size;

    /// <summary>
    /// SafeSyncOn has no field of its own, so raising the change makes bindings read the new status
    /// from the backup service.
    /// </summary>
    private void OnBackupStatusChanged() => OnPropertyChanged(nameof(SafeSyncOn));

    /// <summary>
    /// The flag store's property name is passed on unchanged, so it refreshes LockTutorialOpen or
    /// ToggleBackupTutorialOpen only when the names match these properties.
    /// </summary>
    private void OnTutorialFlagChanged(string name) => OnPropertyChanged(name);

    public override void Dispose()
    {
        _mainNavigationStore.CurrentViewModelChanged -= OnCurrentViewModelChanged;
        _modalStack.CurrentModalChanged -= OnCurrentModalChanged;
        _secureFolderStore.ItemUploadStarted -= OnItemUploadStarted;
        _secureFolderStore.ItemBackupUploadStarted -= OnItemBackupUploadStarted;
        _secureFolderStore.FoldersAdded -= OnFoldersChanged;
        _secureFolderStore.FoldersDeleted -= OnFoldersChanged;
        _secureFolderStore.FolderRenamed -= OnFolderRenamed;
        _secureFolderStore.CurrentFolderChanged -= UpdateFolderTree;
        _secureFolderStore.SecureFolderUnlockingFinished -= OnUnlockingFinished;
        _secureFolderStore.BrokenFileFound -= OnBrokenFileFound;
        _secureFolderStore.StoreSizeChanged -= OnStoreSizeChanged;
        _backupService.BackupStatusChanged -= OnBackupStatusChanged;
        _tutorialFlagStore.OnPropertyChanged -= OnTutorialFlagChanged;
        _activityWatcher.Inactivity -= OnInactivity;
        _activityWatcher.InactivityTimeout -= OnInactivityTimeout;
        // The timer is stopped and the countdown hidden so no inactivity lock can fire after this
        // state has been replaced.
        _activityWatcher.StopTimer();
        IsLockTimerOpen = false;

        // The main screen is dropped with the state, so the next unlock starts afresh.
        _mainNavigationStore.CurrentViewModel?.Dispose();
        _mainNavigationStore.CurrentViewModel = null;
    }
}
