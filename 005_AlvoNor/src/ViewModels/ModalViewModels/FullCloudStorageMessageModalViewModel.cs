using AlvoNor.Stores;
using BrariZo.Factories;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Informs that the cloud account has less free space than the safe needs, so Safe Sync was not
/// enabled.
/// </summary>
class FullCloudStorageMessageModalViewModel : ModalViewModelBase
{
    private readonly ILocalizationFactory _localizationFactory;

    public FullCloudStorageMessageModalViewModel(IModalStack modalStack, ILocalizationFactory localizationFactory) : base(modalStack)
    {
        _localizationFactory = localizationFactory;
    }

    public string Title => _localizationFactory.GetEnableSafeSync();
}
