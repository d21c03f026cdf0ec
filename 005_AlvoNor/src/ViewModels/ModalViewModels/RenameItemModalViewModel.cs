/*
 * Backs a modal for renaming a file or folder held in the secure folder store. Setting
 * ItemToRename seeds NewName, and each NewName change also raises Error so bound views revalidate.
 * The RenameItem command is enabled only while the trimmed name is non-blank and Error is empty.
 * Running it either renames at once or, when a file's extension would change, hands off to a
 * confirmation modal.
 */
using System;
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Services;
using AlvoNor.Stores;
using BrariZo.Factories;
using BrariZo.Services;
using System.IO;

namespace AlvoNor.ViewModels.ModalViewModels;

class RenameItemModalViewModel : ModalViewModelBase
{
    private readonly INotificationService _notificationService;
    private readonly ILogger _logger;
    private readonly IFileService _fileService;
    private readonly ISecureFolderStore _secureFolderStore;
    private readonly IModalService _modalService;
    private readonly ILocalizationFactory _localizationFactory;

    private SecureFolderItemViewModel _itemToRename;
    private string _newName = "";
    private ICommand _renameItem;

    public RenameItemModalViewModel(IModalStack modalStack, INotificationService notificationService,
        ILogger logger, IFileService fileService, ISecureFolderStore secureFolderStore,
        ILocalizationFactory localizationFactory, IModalService modalService) : base(modalStack)
    {
        _notificationService = notificationService;
        _logger = logger;
        _fileService = fileService;
        _secureFolderStore = secureFolderStore;
        _localizationFactory = localizationFactory;
        _modalService = modalService;
    }

    public string Error
    {
        get
        {
            // Format validation runs first, and a null or empty result means the name passed. Only
            // then is the store asked about a duplicate in the same FolderId, using the trimmed
            // name.
            var error = _fileService.ValidateItemName(NewName, ItemToRename.IsFolder);

            if (string.IsNullOrEmpty(error) && _secureFolderStore.CheckIfItemWithNameExists(NewName.Trim(), ItemToRename.IsFolder, ItemToRename.FolderId))
            {
                return _localizationFactory.GetItemAlreadyExists(ItemToRename.IsFolder);
            }

            return error;
        }
    }

    public string NewName
    {
        get => _newName;
        set
        {
            _newName = value;
            OnPropertyChanged(nameof(NewName));
            // Error is computed each time it is read, so raising its change here is what makes
            // bound views re-run validation on every edit.
            OnPropertyChanged(nameof(Error));
        }
    }

    public SecureFolderItemViewModel ItemToRename
    {
        get => _itemToRename;
        set
        {
            _itemToRename = value;
            // Going through the NewName setter raises both change notifications, so validation
            // state matches the seeded name.
            NewName = value.Name;
        }
    }

    public string SelectedItemParentName
    {
        get => _secureFolderStore.GetParentName(ItemToRename);
    }

    public ICommand RenameItem
    {
        get
        {
            if(_renameItem == null)
            {
                // The command is built on first read and cached, so every binding shares one
                // instance.
                _renameItem = new RelayCommand(OnRenameItem,
                    name => !string.IsNullOrWhiteSpace(NewName.Trim()) && string.IsNullOrEmpty(Error));
            }
            return _renameItem;
        }
    }

    private async void OnRenameItem(object parameter)
    {
        var newName = parameter as string;
        var extension = Path.GetExtension(newName);
        var oldName = ItemToRename.Name;
        var oldExtension = Path.GetExtension(oldName);
        try
        {
            // Path.GetExtension decides the branch. Going from "a.txt" to "b.txt" renames
            // directly, while "a.txt" to "a.md" (".txt" vs ".md") opens the confirmation modal.
            // Folders skip this check.
            if (ItemToRename.IsFolder || oldExtension == extension)
            {
                CloseModal.Execute(parameter);
                await _secureFolderStore.RenameItem(ItemToRename, newName);
            }
            else
            {
                _modalService.OpenConfirmExtensionChangeModal(ItemToRename, NewName);
            }
        }
        catch (Exception exc)
        {
            _logger.Log(exc);
            string error;

            if (ItemToRename.IsFolder)
            {
                error = _localizationFactory.GetFolderNotRenamedErrorMessage(oldName);
            }
            else
            {
                error = _localizationFactory.GetFileNotRenamedErrorMessage(oldName);
            }
            _notificationService.Error(error);
        }
    }
}
