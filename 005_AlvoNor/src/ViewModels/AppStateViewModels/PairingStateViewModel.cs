using AlvoNor.Commands;
using AlvoNor.Stores;
using AlvoNor.ViewModels.ModalViewModels;

namespace AlvoNor.ViewModels.AppStateViewModels;

/// <summary>
/// State of an unpaired app: the pairing screens (pairing, then the device list) with the modal
/// on top. It opens on the pairing screen.
/// </summary>
internal class PairingStateViewModel : ViewModelBase
{
    private readonly IPairingNavigationStore _pairingNavigationStore;
    private readonly IModalStack _modalStack;

    public PairingStateViewModel(IPairingNavigationStore pairingNavigationStore, IModalStack modalStack,
        INavigateCommand<PairingViewModel, IPairingNavigationStore> navigatePairingCommand)
    {
        _pairingNavigationStore = pairingNavigationStore;
        _modalStack = modalStack;
        _pairingNavigationStore.CurrentViewModelChanged += OnCurrentViewModelChanged;
        _modalStack.CurrentModalChanged += OnCurrentModalChanged;
        navigatePairingCommand.Execute(null);
    }

    public ViewModelBase CurrentViewModel => _pairingNavigationStore.CurrentViewModel;

    public ModalViewModelBase CurrentModalViewModel => _modalStack.CurrentModal;

    private void OnCurrentViewModelChanged() => OnPropertyChanged(nameof(CurrentViewModel));

    private void OnCurrentModalChanged() => OnPropertyChanged(nameof(CurrentModalViewModel));

    public override void Dispose()
    {
        _pairingNavigationStore.CurrentViewModelChanged -= OnCurrentViewModelChanged;
        _modalStack.CurrentModalChanged -= OnCurrentModalChanged;
        // The next pairing starts on a fresh pairing screen.
        _pairingNavigationStore.CurrentViewModel?.Dispose();
        _pairingNavigationStore.CurrentViewModel = null;
    }
}
