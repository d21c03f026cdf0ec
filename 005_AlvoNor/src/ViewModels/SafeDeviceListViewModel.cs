/*
 * Shows the account's registered devices so the user can replace one or set this machine up as a
 * new safe. The list loads on construction and retries until it succeeds. The service's
 * update-started event also drives the loading flag, and the list is hidden while it loads or
 * while a phone request is pending. Setting up a new device gets the secure folder key from the
 * phone, registers this machine, clears the secure folder store, disables the cloud plugin and
 * finishes pairing, in that order.
 */
using AlvoNor.Commands;
using AlvoNor.Services;

using BrariZo.Device;
using BrariZo.Factories;
using BrariZo.Models;
using BrariZo.Models.UserDeviceResponseModels;
using BrariZo.Providers;
using BrariZo.Services;

using System.Linq;
using System.Windows.Input;

namespace AlvoNor.ViewModels;

internal class SafeDeviceListViewModel : ViewModelBase
{
    private readonly IUserDeviceService _userDeviceService;
    private readonly IModalService _modalService;
    private readonly IPhoneService _phoneService;
    private readonly IMessageRequestFactory _messageRequestFactory;
    private readonly ISecureFolderService _secureFolderService;
    private readonly ICloudStoragePluginProvider _cloudStoragePluginProvider;
    private readonly ILogger _logger;
    private readonly AppViewModel _appModel;

    /// <summary>
    /// Starts true so the list stays hidden until the first load completes.
    /// </summary>
    private bool _updatingDeviceList = true;
    private bool _phoneRequestPending;
    private UserDeviceListModel _userDeviceList;

    private ICommand _openReplaceDeviceModalCommand;
    private ICommand _setupNewSafeCommand;

    public SafeDeviceListViewModel(IUserDeviceService userDeviceService, IModalService modalService, IMessageRequestFactory messageRequestFactory, IPhoneService phoneService, ICloudStoragePluginProvider cloudStoragePluginProvider, ISecureFolderService secureFolderService, ILogger logger, AppViewModel appModel)
    {
        _userDeviceService = userDeviceService;
        _messageRequestFactory = messageRequestFactory;
        _phoneService = phoneService;
        _modalService = modalService;
        _secureFolderService = secureFolderService;
        _cloudStoragePluginProvider = cloudStoragePluginProvider;
        _logger = logger;
        _appModel = appModel;

        // InitializeList loops while this flag is true, so an event that reports false during a
        // retry delay also ends the retry loop.
        _userDeviceService.UpdatingUserDevicesStarted += OnUpdatingUserDevicesStarted;
        InitializeList();
    }

    private void OnUpdatingUserDevicesStarted(bool updating)
    {
        UpdatingDeviceList = updating;
    }

    /// <summary>
    /// Retries every 5 seconds, with no limit, until the device list loads; async void, so
    /// exceptions never reach the caller.
    /// </summary>
    private async void InitializeList()
    {
        UpdatingDeviceList = true;
        while (UpdatingDeviceList)
        {
            try
            {
                UserDeviceList = await _userDeviceService.GetUserDevices();
                UpdatingDeviceList = false;
            }
            catch
            {
                UpdatingDeviceList = true;
                // The pause keeps a failing service from being asked again at once, which would
                // spin on the UI thread.
                await Task.Delay(5000);
            }
        }
    }

    /// <summary>
    /// Depends on both flags, so each of their setters raises a change for it.
    /// </summary>
    public bool ListVisible => !UpdatingDeviceList && !PhoneRequestPending;
    public bool UpdatingDeviceList
    {
        get => _updatingDeviceList;
        set
        {
            _updatingDeviceList = value;
            OnPropertyChanged(nameof(UpdatingDeviceList));
            OnPropertyChanged(nameof(ListVisible));
        }
    }

    public bool PhoneRequestPending
    {
        get => _phoneRequestPending;
        set
        {
            _phoneRequestPending = value;
            OnPropertyChanged(nameof(PhoneRequestPending));
            OnPropertyChanged(nameof(ListVisible));
        }
    }

    public UserDeviceListModel UserDeviceList
    {
        get => _userDeviceList;
        set
        {
            _userDeviceList = value;
            OnPropertyChanged(nameof(UserDeviceList));
            // CanAddMoreDevices is computed from the list, so it must be refreshed whenever the
            // list is replaced.
            OnPropertyChanged(nameof(CanAddMoreDevices));
        }
    }
    /// <summary>
    /// Example: with a limit of 3, two devices give true and three give false. The value is false
    /// until the list loads.
    /// </summary>
    public bool CanAddMoreDevices => _userDeviceList != null && _userDeviceList.Devices.Count() < _userDeviceList.DeviceLimit;

    /// <summary>
    /// Each command is created on first access and reused afterwards.
    /// </summary>
    public ICommand OpenReplaceDeviceModalCommand => _openReplaceDeviceModalCommand ??= new RelayCommand(OnOpenReplaceDeviceModal);
    public ICommand SetupNewSafeCommand => _setupNewSafeCommand ??= new RelayCommand(OnSetupNewDevice);

    /// <summary>
    /// Exceptions are caught and logged here because async void cannot pass them to the command.
    /// The key request passes true where the pairing flow passes false.
    /// </summary>
    private async void OnSetupNewDevice(object obj)
    {
        PhoneRequestPending = true;
        try
        {
            var messageRequest = _messageRequestFactory.CreateFinishPairingRequest();
            await _phoneService.GetSecureFolderKey(messageRequest, true);

            var userDevice = new UserDeviceModel()
            {
                Id = _userDeviceService.GetOrCreateDeviceId(),
                Name = DeviceInfoManager.GetDeviceName()
            };
            await _userDeviceService.AddUserDevice(userDevice);

            // Runs only after the device is added. A failure in any step is logged and skips the
            // remaining steps, while earlier steps stay done.
            await _secureFolderService.ClearSecureFolderStore();
            _cloudStoragePluginProvider.DisablePlugin();
            await _appModel.FinishPairing();
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
        }
        finally
        {
            PhoneRequestPending = false;
        }
    }

    private void OnOpenReplaceDeviceModal(object obj)
    {
        // The command parameter must be a UserDeviceModel, or the cast throws. A null parameter
        // passes the cast as null.
        var userDevice = (UserDeviceModel)obj;
        _modalService.OpenReplaceDeviceWarningModal(userDevice);
    }
}
