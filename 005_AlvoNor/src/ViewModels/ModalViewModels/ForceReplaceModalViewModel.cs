/*
 * Lets this computer take the place of an old device without restoring its backup. SetUserDevice
 * must be called first with the device being replaced. ForceReplace closes the modal and registers
 * this computer under the old device's id. It then turns off the cloud plugin and the backup and
 * awaits FinishPairing. Errors are only logged, and every step after a failing one is skipped.
 */
using System;
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Stores;
using BrariZo.Device;
using BrariZo.Models.UserDeviceResponseModels;
using BrariZo.Providers;
using BrariZo.Services;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Replaces the device without restoring its cloud backup: this computer takes the old device's
/// place with Safe Sync off, and pairing finishes.
/// </summary>
class ForceReplaceModalViewModel : ModalViewModelBase
{
    private readonly AppViewModel _appModel;
    private readonly IUserDeviceService _userDeviceService;
    private readonly ICloudStoragePluginProvider _cloudStoragePluginProvider;
    private readonly ISecureFolderStore _secureFolderStore;
    private readonly ILogger _logger;
    private UserDeviceModel _userDevice;
    private ICommand _forceReplace;

    public ForceReplaceModalViewModel(IModalStack modalStack, AppViewModel appModel, IUserDeviceService userDeviceService,
        ICloudStoragePluginProvider cloudStoragePluginProvider, ISecureFolderStore secureFolderStore, ILogger logger) : base(modalStack)
    {
        _appModel = appModel;
        _userDeviceService = userDeviceService;
        _cloudStoragePluginProvider = cloudStoragePluginProvider;
        _secureFolderStore = secureFolderStore;
        _logger = logger;
    }

    public UserDeviceModel UserDevice => _userDevice;

    public ICommand ForceReplace => _forceReplace ??= new RelayCommand(OnForceReplace);

    public void SetUserDevice(UserDeviceModel userDevice)
    {
        _userDevice = userDevice;
        OnPropertyChanged(nameof(UserDevice));
    }

    private async void OnForceReplace(object parameter)
    {
        CloseModal.Execute(parameter);
        try
        {
            // Unlike the sign-in path, this record leaves CloudEmail and SafeSyncOn at their
            // defaults.
            var newDevice = new UserDeviceModel
            {
                Id = _userDeviceService.GetOrCreateDeviceId(),
                Name = DeviceInfoManager.GetDeviceName()
            };
            // The second argument is the old device's id, which _userDevice must already hold from
            // SetUserDevice.
            await _userDeviceService.UpdateUserDevice(newDevice, _userDevice.Id);
            _cloudStoragePluginProvider.DisablePlugin();
            _secureFolderStore.TurnOffBackup();
            // Pairing finishes only after the device record is updated and the backup is off.
            await _appModel.FinishPairing();
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
        }
    }
}
