/*
 * Confirms a rename that changes the extension, then carries it out. The caller sets ItemToRename
 * and NewName, and the view shows OldExtension and NewExtension. ConfirmRename pops two modals
 * before it awaits the store's RenameItem. A failure is logged and reported as a notification,
 * because no modal is left open to show it.
 */
using System;
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Stores;
using BrariZo.Factories;
using BrariZo.Services;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Asks to confirm a rename that changes a file's extension. Confirming closes this modal and the
/// rename modal under it and renames; cancelling goes back to the rename modal.
/// </summary>
class ConfirmExtensionChangeModalViewModel : ModalViewModelBase
{
    private readonly ISecureFolderStore _secureFolderStore;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationFactory _localizationFactory;
    private readonly ILogger _logger;
    private ICommand _confirmRename;

    public ConfirmExtensionChangeModalViewModel(IModalStack modalStack, ISecureFolderStore secureFolderStore,
        INotificationService notificationService, ILocalizationFactory localizationFactory, ILogger logger) : base(modalStack)
    {
        _secureFolderStore = secureFolderStore;
        _notificationService = notificationService;
        _localizationFactory = localizationFactory;
        _logger = logger;
    }

    public SecureFolderItemViewModel ItemToRename { get; set; }
    public string NewName { get; set; } = "";

    /// <summary>
    /// Path.GetExtension keeps the dot: "report.txt" gives ".txt", and a name with no extension,
    /// such as "README", gives "".
    /// </summary>
    public string OldExtension => Path.GetExtension(ItemToRename?.Name ?? "");
    public string NewExtension => Path.GetExtension(NewName);

    public ICommand ConfirmRename => _confirmRename ??= new RelayCommand(OnConfirmRename);

    private async void OnConfirmRename(object parameter)
    {
        // The name is read before the modals close and the rename runs, so the error message names
        // the item as it was.
        var oldName = ItemToRename.Name;
        _modalStack.Pop(2);
        try
        {
            await _secureFolderStore.RenameItem(ItemToRename, NewName);
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
            _notificationService.Error(_localizationFactory.GetFileNotRenamedErrorMessage(oldName));
        }
    }
}
