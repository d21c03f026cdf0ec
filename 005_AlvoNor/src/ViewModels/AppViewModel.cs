/*
 * Picks and swaps the app's top-level screen state: pairing, locked or unlocked. Each state view
 * model is resolved from the service provider, and the previous one is disposed on every switch.
 * The constructor reads the pairing status. It then restores the saved session when paired, or
 * turns backup off otherwise. Initialize must then be called to show the first state. After that,
 * secure folder lock and unlock events drive the switches. Notifications from the notification
 * service are mirrored onto the UI thread. Window closing is blocked while file edits, uploads or
 * backups are still running.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Interfaces;
using AlvoNor.Properties;
using AlvoNor.Services;
using AlvoNor.Stores;
using AlvoNor.ViewModels.AppStateViewModels;
using AlvoNor.ViewModels.ModalViewModels;
using BrariZo.Models;
using BrariZo.Services;
using Microsoft.Extensions.DependencyInjection;

namespace AlvoNor.ViewModels;

internal class AppViewModel : ViewModelBase
{
    /// <summary>
    /// Used only by SetState to resolve the state view models by type.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    
    private readonly LogoutCommand _logoutCommand;
    private readonly ISecureFolderStore _secureFolderStore;
    private readonly IFileWatcherStore _fileWatcherStore;

    private readonly IModalService _modalService;
    private readonly INotificationService _notificationService;
    
    /// <summary>
    /// Stays null until Initialize or a lock or unlock event picks a state.
    /// </summary>
    private ViewModelBase? _currentStateViewModel = null;
    private readonly ISessionService _sessionService;
    private ICommand _openBackgroundProcesses;

    public AppViewModel(
        IServiceProvider serviceProvider,
        IPairingService pairingService,
        LogoutCommand logoutCommand,
        ISecureFolderStore secureFolderStore,
        ISessionService sessionService,
        IBackupService backupService,
        IModalService modalService,
        IFileWatcherStore fileWatcherStore,
        INotificationService notificationService,
        ICloseNotificationCommand closeNotificationCommand
        )
    {
        _modalService = modalService;
        _fileWatcherStore = fileWatcherStore;
        // Read once here; afterwards only FinishPairing sets it to true and a logout sets it to
        // false.
        Paired = pairingService.CheckIfPaired();
        _serviceProvider = serviceProvider;
        backupService.InitializeBackupStatus();
        _logoutCommand = logoutCommand;
        // These five subscriptions let the command and services hold references to this object
        // until Dispose detaches them.
        _logoutCommand.LoggedOut += OnLoggedOut;
        _secureFolderStore = secureFolderStore;
        _secureFolderStore.SecureFolderUnlocked += SetUnlockedState;
        _secureFolderStore.SecureFolderLocked += SetLockedState;
        _notificationService = notificationService;
        _notificationService.NotificationAdded += OnNotificationAdded;
        _notificationService.NotificationRemoved += OnNotificationRemoved;
        CloseNotification = closeNotificationCommand;
        _sessionService = sessionService;

        // A paired install restores its saved session; an unpaired one gets backup switched off on
        // the store instead.
        if (Paired)
        {
            _sessionService.LoadSession();
        }
        else
        {
            _secureFolderStore.TurnOffBackup();
        }
    }

    /// <summary>
    /// Read live from the store; SetState raises its change notification on every state switch.
    /// </summary>
    public bool Unlocked => _secureFolderStore.Unlocked;
    
    public ViewModelBase? CurrentStateViewModel 
    { 
        get => _currentStateViewModel;

        set
        {
            _currentStateViewModel = value;
            OnPropertyChanged(nameof(CurrentStateViewModel));
        }
    }

    public bool Paired { get; set; }

    /// <summary>Shown over every state, pairing and locked as well as unlocked.</summary>
    public ObservableCollection<NotificationModel> Notifications { get; } = new();
    public ICloseNotificationCommand CloseNotification { get; }

    public ICommand OpenBackgroundProcesses
    {
        get
        {
            // Built on first access and then reused.
            return _openBackgroundProcesses ??= new RelayCommand(OnOpenBackgroundProcess);
        }
    }

    public event Action? LoggedIn;

    /// <summary>
    /// Returns true to let the window close. When locked, it returns true without checking
    /// anything. When unlocked and any activity is running, it sets e.Cancel and opens the warning
    /// modal. The modal names a single case by priority: backup, then upload, then file edit. For
    /// example, an upload plus an open file edit gives UploadProcess.
    /// </summary>
    public bool CheckAndCloseApp(CancelEventArgs e)
    {
        if (Unlocked)
        {
            bool hasFileEdit = _fileWatcherStore.HasRunningProcess();
            bool hasUploadingProcess = _secureFolderStore.HasUploadingProcess();
            bool hasBackupProcess = _secureFolderStore.HasBackupProcess();

            if (hasFileEdit || hasUploadingProcess || hasBackupProcess){
                CloseAppCase closeAppCase =
                    hasBackupProcess ? CloseAppCase.BackupProcess : (
                        hasUploadingProcess ? CloseAppCase.UploadProcess :
                        CloseAppCase.FileEdit);
                e.Cancel = true;
                _modalService.OpenCloseAppWarningModal(closeAppCase);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The constructor does not choose a state, so this must run once after construction; paired
    /// starts locked, unpaired starts at pairing.
    /// </summary>
    public void Initialize()
    {
        if (Paired)
        {
            SetLockedState();
            return;
        }

        SetPairingState();
    }

    public Task Login()
    {
        // Raises LoggedIn only when something is subscribed; the returned task is already
        // complete.
        if (LoggedIn != null)
        {
            LoggedIn.Invoke();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Steps run in order: save the session, force the manifest unlocked, persist settings, then
    /// raise LoggedIn. Paired is set last, so LoggedIn handlers still see it as false.
    /// </summary>
    public async Task FinishPairing()
    {
        await _sessionService.SaveSessionAsync();
        await _secureFolderStore.ForceUnlockManifest();
        Settings.Default.Save();
        await Login();
        Paired = true;
    }

    public void SetUnlockedState()
    {
        SetState<UnlockedStateViewModel>();
    }

    /// <summary>
    /// The flag is set on the new locked view model after it has already become the current state.
    /// </summary>
    public void SetLockedState(bool timedOut = false)
    {
        LockedStateViewModel lockedStateViewModel = SetState<LockedStateViewModel>();
        lockedStateViewModel.TimedOut = timedOut;
    }

    public void SetPairingState()
    {
        SetState<PairingStateViewModel>();
    }
    
    /// <summary>
    /// Raises the Unlocked change first, then disposes the outgoing state before resolving T. It
    /// returns the new instance so callers can configure it, as SetLockedState does.
    /// </summary>
    private T SetState<T>() where T: ViewModelBase
    {
        OnPropertyChanged(nameof(Unlocked));
        
        CurrentStateViewModel?.Dispose();

        T viewModel = _serviceProvider.GetRequiredService<T>();
        CurrentStateViewModel = viewModel;
        return viewModel;
    }

    public override void Dispose()
    {
        _secureFolderStore.SecureFolderUnlocked -= SetUnlockedState;
        _secureFolderStore.SecureFolderLocked -= SetLockedState;
        _logoutCommand.LoggedOut -= OnLoggedOut;
        _notificationService.NotificationAdded -= OnNotificationAdded;
        _notificationService.NotificationRemoved -= OnNotificationRemoved;
        
        base.Dispose();
    }

    /// <summary>
    /// Dispatcher.Invoke runs the add on the UI thread that owns the bound collection and blocks
    /// the raising thread until it finishes.
    /// </summary>
    private void OnNotificationAdded(NotificationModel notification) =>
        Application.Current.Dispatcher.Invoke(() => Notifications.Add(notification));

    private void OnNotificationRemoved(NotificationModel notification) =>
        Application.Current.Dispatcher.Invoke(() => Notifications.Remove(notification));

    /// <summary>
    /// Only clears the flag; the screen state itself is not changed here.
    /// </summary>
    private void OnLoggedOut()
    {
        Paired = false;
    }

    /// <summary>
    /// Each run opens a new, non-modal window.
    /// </summary>
    private void OnOpenBackgroundProcess(object? obj)
    {
        var window = new BackgroundProcessesWindow();
        window.Show();
    }
}
