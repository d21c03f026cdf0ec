using AlvoNor.Stores;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Informs that an import was refused because it would exceed the safe's storage limit.
/// </summary>
class StorageLimitExceededMessageModalViewModel : ModalViewModelBase
{
    public StorageLimitExceededMessageModalViewModel(IModalStack modalStack) : base(modalStack)
    {
    }
}
