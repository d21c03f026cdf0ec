using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Services;
using AlvoNor.Stores;
using BrariZo.Providers;
using BrariZo.Services;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// The sign-in modal after a failed attempt: the user signs in again, or replaces the device
/// without restoring the backup.
/// </summary>
class RetrySignInToCloudModalViewModel : SignInToCloudModalViewModel
{
    private ICommand _openForceReplaceModal;

    public RetrySignInToCloudModalViewModel(IModalStack modalStack, AppViewModel appModel, IModalService modalService,
        IUserService userService, IUserDeviceService userDeviceService, ICloudStoragePluginProvider cloudStoragePluginProvider,
        ISecureFolderStore secureFolderStore, ILogger logger)
        : base(modalStack, appModel, modalService, userService, userDeviceService, cloudStoragePluginProvider, secureFolderStore, logger)
    {
    }

    public ICommand OpenForceReplaceModal => _openForceReplaceModal ??= new RelayCommand(parameter =>
    {
        CloseModal.Execute(parameter);
        _modalService.OpenForceReplaceModal(UserDevice);
    });
}
