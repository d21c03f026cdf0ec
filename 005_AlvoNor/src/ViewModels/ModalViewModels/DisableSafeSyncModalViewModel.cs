/*
 * Turns off Safe Sync after confirmation. Disable closes the modal first, then awaits the store's
 * DisableBackup. Only if that returns does it disable the cloud plugin and show a success
 * notification. Any exception is logged and shown as an error notification, and the steps after it
 * are skipped.
 */
using System;
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Stores;
using BrariZo.Factories;
using BrariZo.Providers;
using BrariZo.Services;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Asks to turn off Safe Sync; disabling asks the phone through the store's DisableBackup and then
/// signs the cloud plugin out.
/// </summary>
class DisableSafeSyncModalViewModel : ModalViewModelBase
{
    private readonly ISecureFolderStore _secureFolderStore;
    private readonly ICloudStoragePluginProvider _cloudStoragePluginProvider;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationFactory _localizationFactory;
    private readonly ILogger _logger;
    private ICommand _disable;

    public DisableSafeSyncModalViewModel(IModalStack modalStack, ISecureFolderStore secureFolderStore,
        ICloudStoragePluginProvider cloudStoragePluginProvider, INotificationService notificationService,
        ILocalizationFactory localizationFactory, ILogger logger) : base(modalStack)
    {
        _secureFolderStore = secureFolderStore;
        _cloudStoragePluginProvider = cloudStoragePluginProvider;
        _notificationService = notificationService;
        _localizationFactory = localizationFactory;
        _logger = logger;
    }

    public string Title => _localizationFactory.GetDisableSafeSync();

    public ICommand Disable => _disable ??= new RelayCommand(OnDisable);

    private async void OnDisable(object parameter)
    {
        // The modal is popped before the awaited work, so the dialog is gone while the backup is
        // switched off and the result arrives as a notification.
        CloseModal.Execute(parameter);
        try
        {
            await _secureFolderStore.DisableBackup();
            // This runs only after DisableBackup completed without throwing, so the plugin stays
            // active if the backup could not be turned off.
            _cloudStoragePluginProvider.DisablePlugin();
            _notificationService.Success(_localizationFactory.GetSafeSyncOffSuccessMessage());
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
            _notificationService.Error(_localizationFactory.GetSafeSyncOffErrorMessage());
        }
    }
}
