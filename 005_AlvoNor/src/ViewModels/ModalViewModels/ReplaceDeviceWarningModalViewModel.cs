using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Services;
using AlvoNor.Stores;
using BrariZo.Models.UserDeviceResponseModels;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Warns that the chosen device will lose its access to the safe; confirming sends the replace
/// request to the phone.
/// </summary>
class ReplaceDeviceWarningModalViewModel : ModalViewModelBase
{
    private readonly IModalService _modalService;
    private UserDeviceModel _userDevice;
    private ICommand _replaceDevice;

    public ReplaceDeviceWarningModalViewModel(IModalStack modalStack, IModalService modalService) : base(modalStack)
    {
        _modalService = modalService;
    }

    public UserDeviceModel UserDevice => _userDevice;

    public ICommand ReplaceDevice => _replaceDevice ??= new RelayCommand(parameter =>
    {
        CloseModal.Execute(parameter);
        _modalService.OpenReplaceDeviceRequestModal(_userDevice);
    });

    public void SetUserDevice(UserDeviceModel userDevice)
    {
        _userDevice = userDevice;
        OnPropertyChanged(nameof(UserDevice));
    }
}
