/*
 * Sends a replace-device request as soon as the modal is built, then moves the account's device
 * registration to this machine. When the key request finishes, the modal closes either way, and a
 * failure is logged and stops the flow. On success, a device with sync on is sent to the cloud
 * sign-in modal. Otherwise the device record is replaced, an enabled Google Drive plugin is logged
 * out and pairing finishes.
 */
using System;
using AlvoNor.Services;
using AlvoNor.Stores;
using BrariZo.Factories;
using BrariZo.Models.RequestModels;
using BrariZo.Models.UserDeviceResponseModels;
using BrariZo.Plugins;
using BrariZo.Providers;
using BrariZo.Services;
using BrariZo.Device;

namespace AlvoNor.ViewModels.ModalViewModels;

class ReplaceDeviceRequestModalViewModel : ModalViewModelBase
{
    private readonly AppViewModel _appModel;
    private readonly IMessageRequestFactory _messageRequestFactory;
    private readonly IPhoneService _phoneService;
    private readonly IModalService _modalService;
    private readonly IUserDeviceService _userDeviceService;
    private readonly ICloudStoragePluginProvider _cloudStoragePluginProvider;
    private readonly ILogger _logger;
    private UserDeviceModel _userDevice;

    public ReplaceDeviceRequestModalViewModel(IModalStack modalStack, AppViewModel appModel,
        IMessageRequestFactory messageRequestFactory, IPhoneService phoneService,
        IModalService modalService, IUserDeviceService userDeviceService,
        ICloudStoragePluginProvider cloudStoragePluginProvider, ILogger logger) : base(modalStack)
    {
        _appModel = appModel;
        _cloudStoragePluginProvider = cloudStoragePluginProvider;
        _messageRequestFactory = messageRequestFactory;
        _phoneService = phoneService;
        _modalService = modalService;
        _userDeviceService = userDeviceService;
        _logger = logger;
        // This call is not awaited. _userDevice is read only after the key request completes, so
        // SetUserDevice must have been called by then.
        RequestReplaceDevice();
    }

    public void SetUserDevice(UserDeviceModel userDevice)
    {
        _userDevice = userDevice;
    }

    private async void RequestReplaceDevice()
    {
        GetMySafeMessageRequest request = _messageRequestFactory.CreateReplaceDeviceRequest();
        try
        {
            await _phoneService.GetSecureFolderKey(request, true);
        }
        catch(Exception exc)
        {
            _logger.Log(exc);
            return;
        }
        finally
        {
            // Runs on success and on failure, including the early return in the catch block.
            CloseModal.Execute(this);
        }

        if (_userDevice.SafeSyncOn)
        {
            _modalService.OpenSignInToCloudModal(_userDevice);
            return;
        }
        
        try
        {
            var oldDeviceId = _userDevice.Id;
            var newDevice = new UserDeviceModel
            {
                Id = _userDeviceService.GetOrCreateDeviceId(),
                Name = DeviceInfoManager.GetDeviceName()
            };

            // The new record takes the stored or newly created device id and replaces the entry
            // held under the old id.
            await _userDeviceService.UpdateUserDevice(newDevice, oldDeviceId);
            var plugin = _cloudStoragePluginProvider.InitializePlugin("GoogleDrive");
            if (plugin is not null && plugin.GetPluginEnabledState())
            {
                plugin.Logout();
            }
            await _appModel.FinishPairing();
        }
        catch (Exception e)
        {
            // As an async void method it returns no task to callers, so errors here are only
            // logged.
            _logger.Log(e);
        }
    }
}
