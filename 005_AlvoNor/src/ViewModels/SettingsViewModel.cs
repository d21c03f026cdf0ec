/*
 * Hosts the settings screen. It exposes the current page from the settings navigation store and
 * the current modal from the modal stack, re-raises their change events as property notifications
 * for binding, and opens the general settings page on construction.
 */
using AlvoNor.Commands;
using AlvoNor.Stores;
using AlvoNor.ViewModels.ModalViewModels;

namespace AlvoNor.ViewModels;
internal class SettingsViewModel : ViewModelBase
{
    protected readonly IModalStack _modalStack;
    private readonly ISettingsNavigationStore _settingsNavigationStore;
    public INavigateCommand<GeneralSettingsViewModel, ISettingsNavigationStore> NavigateGeneralSettingsCommand { get; init; }
    public INavigateCommand<SecuritySettingsViewModel, ISettingsNavigationStore> NavigateSecuritySettingsCommand { get; init; }
    public ViewModelBase CurrentPageViewModel => _settingsNavigationStore.CurrentViewModel;
    public ModalViewModelBase CurrentModalViewModel => _modalStack.CurrentModal;
    public SettingsViewModel(IModalStack modalStack,
                             ISettingsNavigationStore settingsNavigationStore,
                             INavigateCommand<GeneralSettingsViewModel, ISettingsNavigationStore> navigateGeneralSettingsCommand,
                             INavigateCommand<SecuritySettingsViewModel, ISettingsNavigationStore> navigateSecuritySettingsCommand)
    {
        _modalStack = modalStack;
        _modalStack.CurrentModalChanged += OnCurrentModalChanged;
        _settingsNavigationStore = settingsNavigationStore;
        // Subscribing before the first navigation below lets that page change raise
        // CurrentPageViewModel.
        _settingsNavigationStore.CurrentViewModelChanged += OnCurrentPageChanged;
        NavigateGeneralSettingsCommand = navigateGeneralSettingsCommand;
        NavigateSecuritySettingsCommand = navigateSecuritySettingsCommand;
        NavigateGeneralSettingsCommand.Execute(this);
    }
    private void OnCurrentModalChanged()
    {
        OnPropertyChanged("CurrentModalViewModel");
    }
    private void OnCurrentPageChanged()
    {
        OnPropertyChanged("CurrentPageViewModel");
    }

    /// <summary>
    /// Detaches the two handlers attached in the constructor.
    /// </summary>
    public override void Dispose()
    {
        _modalStack.CurrentModalChanged -= OnCurrentModalChanged;
        _settingsNavigationStore.CurrentViewModelChanged -= OnCurrentPageChanged;
    }
}
