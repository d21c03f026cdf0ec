using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Stores;
using BrariZo.Factories;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Asks to turn on Safe Sync; enabling runs SetCloudStorageCommand, which asks the phone, signs in
/// to the cloud, checks its free space and sets up the backup store.
/// </summary>
class EnableSafeSyncModalViewModel : ModalViewModelBase
{
    private readonly ILocalizationFactory _localizationFactory;
    private readonly SetCloudStorageCommand _setCloudStorageCommand;
    private ICommand _enable;

    public EnableSafeSyncModalViewModel(IModalStack modalStack, ILocalizationFactory localizationFactory,
        SetCloudStorageCommand setCloudStorageCommand) : base(modalStack)
    {
        _localizationFactory = localizationFactory;
        _setCloudStorageCommand = setCloudStorageCommand;
    }

    public string Title => _localizationFactory.GetEnableSafeSync();

    public ICommand Enable => _enable ??= new RelayCommand(parameter =>
    {
        // Closed first: the command may open the full-storage modal in its place.
        CloseModal.Execute(parameter);
        _setCloudStorageCommand.Execute(parameter);
    });
}
