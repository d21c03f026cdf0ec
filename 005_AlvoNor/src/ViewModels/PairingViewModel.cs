/*
 * Drives pairing: it starts a session, then finalizes it from a response or detects an existing
 * installer pairing, and decides where to go next. After pairing it loads the user and the
 * account's devices. If other devices exist but this machine's id is not among them, it navigates
 * to the device list to replace or set up a device. Otherwise it requests the secure folder key
 * from the phone, restores cloud backup for a known device with sync on, registers the device if
 * it is new, and asks AppViewModel to finish pairing. FinalizingPairing flags the work for the UI
 * and is cleared in a finally block.
 */
using CloudStoragePlugin;

using AlvoNor.Commands;
using AlvoNor.Models;
using AlvoNor.Properties;
using AlvoNor.Stores;

using BrariZo.Device;
using BrariZo.Factories;
using BrariZo.Models;
using BrariZo.Models.UserDeviceResponseModels;
using BrariZo.Providers;
using BrariZo.Services;
using BrariZo.Utils;
using BrariZo.WebServices.ResponseModels;

namespace AlvoNor.ViewModels;

internal class PairingViewModel : ViewModelBase
{
    private readonly IPairingService _pairingService;
    private readonly ISecureFolderStore _secureFolderStore;
    private readonly IUserService _userService;
    private readonly IBackupService _backupService;
    private readonly ISecureFolderService _secureFolderService;
    private readonly ICloudStoragePluginProvider _cloudStoragePluginProvider;
    private readonly AppViewModel _appViewModel;
    private readonly IPhoneService _phoneService;
    private readonly IMessageRequestFactory _messageRequestFactory;
    private readonly IUserDeviceService _userDeviceService;
    private bool _finalizingPairing;

    /// <summary>
    /// Read from the saved Development setting; the setter changes only this instance and does not
    /// save it.
    /// </summary>
    private bool _developmentEnabled = (Settings.Default.Development);
    public PairingViewModel(IPairingService pairingService, ISecureFolderStore secureFolderStore, IUserService userService, ISessionService sessionService, ISecureFolderService secureFolderService, AppViewModel appViewModel, ICloudStoragePluginProvider cloudStoragePluginProvider, INavigateCommand<SafeDeviceListViewModel, IPairingNavigationStore> navigateReplaceOrSetupDeviceCommand, IPhoneService phoneService, IMessageRequestFactory messageRequestFactory, IUserDeviceService userDeviceService, IBackupService backupService, ICredentialService credentialService)
    {
        _pairingService = pairingService;
        _secureFolderStore = secureFolderStore;
        _userService = userService;
        _secureFolderService = secureFolderService;
        _appViewModel = appViewModel;
        _cloudStoragePluginProvider = cloudStoragePluginProvider;
        _phoneService = phoneService;
        _messageRequestFactory = messageRequestFactory;
        NavigateReplaceOrSetupDeviceCommand = navigateReplaceOrSetupDeviceCommand;
        _userDeviceService = userDeviceService;
        _backupService = backupService;
    }
    public INavigateCommand<SafeDeviceListViewModel, IPairingNavigationStore> NavigateReplaceOrSetupDeviceCommand { get; }

    public bool FinalizingPairing
    {
        get => _finalizingPairing;
        set
        {
            _finalizingPairing = value;
            OnPropertyChanged(nameof(FinalizingPairing));
        }
    }

    public string EnvironmentName => DevelopmentEnabled ? "Dev" : "QA";
    public bool DevelopmentEnabled
    {
        get => _developmentEnabled;
        set
        {
            _developmentEnabled = value;
            OnPropertyChanged(nameof(DevelopmentEnabled));
            // EnvironmentName is computed from this flag, so its change is raised here too, or
            // bindings would keep the old name.
            OnPropertyChanged(nameof(EnvironmentName));
        }
    }

    public PairingSession InitPairing() => _pairingService.InitPairing();

    /// <summary>
    /// Returns true when pairing finished or the device list was opened, and false when a later
    /// step failed.
    /// </summary>
    public async Task<bool> FinalizePairing(PairingResponse response)
    {
        _pairingService.FinalizePairing(response);

        return await CheckDevicesAndProcessToNextSteps();
    }

    public async Task<bool> CheckIfPairedWithInstaller()
    {
        // With no installer pairing nothing else runs. The flag is raised before the device checks
        // so the UI shows progress while they run.
        if (_pairingService.CheckIfPairedWithInstaller())
        {
            FinalizingPairing = true;
            return await CheckDevicesAndProcessToNextSteps();
        }

        return false;
    }

    /// <summary>
    /// Any exception in the outer try is swallowed and yields false.
    /// </summary>
    private async Task<bool> CheckDevicesAndProcessToNextSteps()
    {
        try
        {
            await _userService.InitializeUser(true);
            // Read up front; whether this manifest file exists later decides if a backup store
            // must be searched for.
            var manifestPath = _secureFolderService.GetManifestURL();
            var deviceId = _userDeviceService.GetOrCreateDeviceId();
            var devices = await _userDeviceService.GetUserDevices();
            var existingDevice = devices.Devices.FirstOrDefault(ud => ud.Id == deviceId);
            // Example: the account lists two devices and neither has this id, so it navigates and
            // returns true without calling FinishPairing. An account with no devices goes on as a
            // new device.
            if (devices.Devices.Length > 0 && existingDevice == null)
            {
                // Returning here still passes through the finally, so FinalizingPairing is
                // cleared.
                NavigateReplaceOrSetupDeviceCommand.Execute(null);
                return true;
            }

            FinalizingPairing = true;

            // Without the key nothing further runs: no backup restore, no device registration and
            // no FinishPairing.
            try
            {
                var messageRequest = _messageRequestFactory.CreateFinishPairingRequest();
                await _phoneService.GetSecureFolderKey(messageRequest, false);
            }
            catch
            {
                FinalizingPairing = false;
                return false;
            }

            // Backup is restored only for a device already on the account that had SafeSync on.
            if (existingDevice != null && existingDevice.SafeSyncOn)
            {
                var plugins = _cloudStoragePluginProvider.GetCloudStoragePlugins();
                // Plugins are tried in order. The first enabled plugin that authorizes ends the
                // loop, and one that throws passes to the next. Each disabled plugin turns backup
                // off in the store, though a later plugin can turn it on again.
                foreach (var plugin in plugins)
                {
                    var initializedPlugin = _cloudStoragePluginProvider.InitializePlugin(plugin.PluginName);
                    if (initializedPlugin.GetPluginEnabledState())
                    {
                        try
                        {
                            initializedPlugin.Authorize();
                            _backupService.SetBackupStatus(true);
                            // When the manifest already exists, authorizing is enough. Otherwise
                            // the user's stores are searched for one whose name is the device id
                            // text in upper case.
                            if (File.Exists(manifestPath) == false)
                            {
                                var backupStores = await initializedPlugin.GetStores(_userService.GetUserId().ToString());
                                var store = backupStores.FirstOrDefault(s => s.Name == existingDevice.Id.ToString().ToUpper());
                                if (store != null)
                                {
                                    initializedPlugin.SetStore(store.Id);
                                    _secureFolderStore.TurnOnBackup(plugin.PluginName);
                                    break;
                                }
                                else
                                {
                                    // When no store matches, the plugin is logged out, and the
                                    // break below still stops the loop, so no other plugin is
                                    // tried.
                                    initializedPlugin.Logout();
                                }
                            }

                            break;
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    else
                    {
                        _secureFolderStore.TurnOffBackup();
                    }
                }
            }

            // A device not yet on the account is registered under this machine's name, with
            // tutorials enabled and backup off. The setting is saved before the network call, so
            // it stays saved even if AddUserDevice throws.
            if (existingDevice == null)
            {
                Settings.Default.TutorialsEnabled = true;
                Settings.Default.Save();
                _secureFolderStore.TurnOffBackup();
                var userDevice = new UserDeviceModel
                {
                    Id = deviceId,
                    Name = DeviceInfoManager.GetDeviceName()
                };
                await _userDeviceService.AddUserDevice(userDevice);
            }
        }
        catch
        {
            return false;
        }
        finally
        {
            FinalizingPairing = false;
        }

        // Reached only when all checks succeeded without navigating away, after FinalizingPairing
        // has already been cleared.
        await _appViewModel.FinishPairing();
        return true;
    }
}
