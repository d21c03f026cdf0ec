/*
 * Restores a replaced device's setup from its cloud backup. SetUserDevice must be called first
 * with the old device. SignIn authenticates the cloud plugin with that device's email and finds
 * the backup store named after the old device. It then registers this computer in its place with
 * Safe Sync on, turns the backup on and finishes pairing. A failed sign-in, a missing store or any
 * exception closes this modal and opens the retry modal for the same device.
 */
using System;
using System.Linq;
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Services;
using AlvoNor.Stores;
using BrariZo.Device;
using BrariZo.Models.UserDeviceResponseModels;
using BrariZo.Providers;
using BrariZo.Services;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Replacing a device that had Safe Sync on: signs in to the cloud account of the old device, takes
/// over its backup store and finishes pairing, so the safe is restored from the backup. A failed
/// sign-in or a missing store opens the retry modal.
/// </summary>
class SignInToCloudModalViewModel : ModalViewModelBase
{
    private readonly AppViewModel _appModel;
    /// <summary>
    /// Protected so that the retry subclass can open the force-replace modal through it.
    /// </summary>
    protected readonly IModalService _modalService;
    private readonly IUserService _userService;
    private readonly IUserDeviceService _userDeviceService;
    private readonly ICloudStoragePluginProvider _cloudStoragePluginProvider;
    private readonly ISecureFolderStore _secureFolderStore;
    private readonly ILogger _logger;
    private UserDeviceModel _userDevice;
    private bool _signingIn;
    private ICommand _signIn;

    public SignInToCloudModalViewModel(IModalStack modalStack, AppViewModel appModel, IModalService modalService,
        IUserService userService, IUserDeviceService userDeviceService, ICloudStoragePluginProvider cloudStoragePluginProvider,
        ISecureFolderStore secureFolderStore, ILogger logger) : base(modalStack)
    {
        _appModel = appModel;
        _modalService = modalService;
        _userService = userService;
        _userDeviceService = userDeviceService;
        _cloudStoragePluginProvider = cloudStoragePluginProvider;
        _secureFolderStore = secureFolderStore;
        _logger = logger;
    }

    /// <summary>The device being replaced.</summary>
    public UserDeviceModel UserDevice => _userDevice;

    public bool SigningIn
    {
        get => _signingIn;
        private set
        {
            _signingIn = value;
            OnPropertyChanged(nameof(SigningIn));
        }
    }

    /// <summary>
    /// SigningIn disables the command while a sign-in is running, so a second click cannot start
    /// another.
    /// </summary>
    public ICommand SignIn => _signIn ??= new RelayCommand(OnSignIn, _ => !SigningIn);

    public void SetUserDevice(UserDeviceModel userDevice)
    {
        _userDevice = userDevice;
        OnPropertyChanged(nameof(UserDevice));
    }

    private async void OnSignIn(object parameter)
    {
        SigningIn = true;
        try
        {
            var plugin = _cloudStoragePluginProvider.InitializePlugin("GoogleDrive");
            // A device with no stored email is passed an empty string.
            var auth = await plugin.Authenticate(_userDevice.CloudEmail ?? "");
            App.BringToTop();
            if (!auth.Success)
            {
                OpenRetry();
                return;
            }

            // The old device's backup store is named after its upper-case id.
            var stores = await plugin.GetStores(_userService.GetUserId().ToString());
            // Names are compared exactly, so the id is upper-cased to match the store naming.
            var store = stores.FirstOrDefault(s => s.Name == _userDevice.Id.ToString().ToUpper());
            if (store == null)
            {
                // The plugin is signed out before the retry modal opens, so the next attempt
                // starts signed out.
                plugin.Logout();
                OpenRetry();
                return;
            }

            // The store is selected before TurnOnBackup, which receives only the plugin's assembly
            // name.
            plugin.SetStore(store.Id);
            var newDevice = new UserDeviceModel
            {
                Id = _userDeviceService.GetOrCreateDeviceId(),
                Name = DeviceInfoManager.GetDeviceName(),
                CloudEmail = _userDevice.CloudEmail,
                SafeSyncOn = true
            };
            await _userDeviceService.UpdateUserDevice(newDevice, _userDevice.Id);
            await _secureFolderStore.TurnOnBackup(plugin.GetAssemblyName());
            // The modal closes only once the backup is on, so a failure before this point leaves
            // it open for OpenRetry to pop.
            CloseModal.Execute(parameter);
            await _appModel.FinishPairing();
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
            OpenRetry();
        }
        finally
        {
            // This runs on every path, including the early returns, so the command is enabled
            // again.
            SigningIn = false;
        }
    }

    private void OpenRetry()
    {
        // Pops the top modal, normally this one, before the retry modal opens in its place. The
        // retry modal derives from this class, so a failure there leads to yet another retry.
        CloseModal.Execute(null);
        _modalService.OpenRetrySignInToCloudModal(_userDevice);
    }
}
