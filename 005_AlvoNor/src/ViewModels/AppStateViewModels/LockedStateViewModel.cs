/*
 * Backs the locked screen. Unlock marks the view busy, clears the timed-out flag and asks the
 * secure folder store to unlock the manifest. The callback it passes only handles a failure,
 * reporting the error on the UI thread and clearing the busy flag. The current modal is read
 * through from the modal stack, and its change event is subscribed in the constructor and removed
 * in Dispose.
 */
using System.Windows;
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Services;
using AlvoNor.Stores;
using AlvoNor.ViewModels.ModalViewModels;
using BrariZo.Services;

namespace AlvoNor.ViewModels.AppStateViewModels;

/// <summary>
/// State of a paired, locked app. Unlock asks the phone for the key; on success the store raises
/// SecureFolderUnlocked and AppViewModel moves on to the unlocked state.
/// </summary>
internal class LockedStateViewModel : ViewModelBase
{
    private readonly ISecureFolderStore _secureFolderStore;
    private readonly IModalStack _modalStack;
    private readonly IModalService _modalService;
    private readonly INotificationService _notificationService;
    private bool _timedOut;
    private bool _isUnlocking;
    private ICommand? _unlock;
    private ICommand? _openLogoutModal;

    public LockedStateViewModel(ISecureFolderStore secureFolderStore, IModalStack modalStack, IModalService modalService,
        INotificationService notificationService)
    {
        _secureFolderStore = secureFolderStore;
        _modalStack = modalStack;
        _modalService = modalService;
        _notificationService = notificationService;
        // Without this handler the bound CurrentModalViewModel would keep showing the modal that
        // was current when the view model was built.
        _modalStack.CurrentModalChanged += OnCurrentModalChanged;
    }

    /// <summary>True when the lock came from inactivity.</summary>
    public bool TimedOut
    {
        get => _timedOut;
        set
        {
            _timedOut = value;
            OnPropertyChanged(nameof(TimedOut));
        }
    }

    /// <summary>True while the unlock request waits for the phone.</summary>
    public bool IsUnlocking
    {
        get => _isUnlocking;
        private set
        {
            _isUnlocking = value;
            OnPropertyChanged(nameof(IsUnlocking));
        }
    }

    public ModalViewModelBase CurrentModalViewModel => _modalStack.CurrentModal;

    /// <summary>
    /// The can-execute check refuses a second unlock while a request is already waiting for the
    /// phone.
    /// </summary>
    public ICommand Unlock => _unlock ??= new RelayCommand(_ => OnUnlock(), _ => !IsUnlocking);

    public ICommand OpenLogoutModal => _openLogoutModal ??= new RelayCommand(_ => _modalService.OpenLogoutModal());

    private void OnUnlock()
    {
        IsUnlocking = true;
        // A new unlock attempt clears the inactivity notice, so the locked screen stops showing it
        // as a timed-out lock.
        TimedOut = false;
        // The callback runs only when unlocking fails. Invoke makes it update IsUnlocking and show
        // the error on the UI thread, where the bound state lives.
        _secureFolderStore.UnlockManifest(ex => Application.Current.Dispatcher.Invoke(() =>
        {
            IsUnlocking = false;
            _notificationService.Error(ex.Message);
        }));
    }

    /// <summary>
    /// The modal itself lives in the stack, so only a change notification is needed for bindings to
    /// read it again.
    /// </summary>
    private void OnCurrentModalChanged() => OnPropertyChanged(nameof(CurrentModalViewModel));

    public override void Dispose()
    {
        _modalStack.CurrentModalChanged -= OnCurrentModalChanged;
    }
}
