/*
 * Shows the contents of the current secure folder and turns imports, replacements, moves and
 * folder creation into refreshes of that list. Lists are reloaded from the store with the chosen
 * order column and direction. A move into the folder being viewed reloads the list, and a move
 * elsewhere drops the row. Duplicate file imports open a replace dialog. Disposing removes every
 * handler the constructor added and returns the store to the root folder.
 */
using AlvoNor.Commands.FolderCommands;
using AlvoNor.Commands.ItemCommands;
using Domain.Models;
using AlvoNor.Services;
using AlvoNor.Stores;

using AlvoNor.ViewModels.TutorialViewModels;

using BrariZo.Factories;
using BrariZo.Models;
using BrariZo.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace AlvoNor.ViewModels;

internal class SecureFolderViewModel : SecureFolderViewModelBase
{
    private readonly ILocalizationFactory _localizationFactory;
    public SecureFolderViewModel(IImportFolderCommand importFolderCommand, IImportFileCommand importFileCommand,
        IImportItemsCommand importItemsCommand, IReplaceItemCommand replaceItemCommand,
        IExportItemCommand exportItemCommand, IExportItemsCommand exportItemsCommand,
        IMoveItemsCommand moveItemCommand, IDeleteItemCommand deleteItemCommand, IDeleteItemsCommand deleteItemsCommand,
        IOpenItemCommand openItemCommand, ISecureFolderService secureFolderService, ISecureFolderStore secureFolderStore,
        IFileWatcherStore fileWatcherStore, IModalService modalService, INotificationService notificationService, ILocalizationFactory localizationFactory, ITutorialFlagStore tutorialFlagStore, ILogger logger)
        : base(exportItemCommand, exportItemsCommand, deleteItemCommand, deleteItemsCommand, openItemCommand, moveItemCommand, secureFolderService, secureFolderStore, fileWatcherStore, modalService, notificationService, logger)
    {
        ImportFolder = importFolderCommand;
        ImportFile = importFileCommand;
        ImportItems = importItemsCommand;
        ReplaceItem = replaceItemCommand;
        ImportFile.FileImported += OnFileImport;
        ReplaceItem.FolderReplaceExecuted += OnItemReplace;
        ReplaceItem.FileReplaceExecuted += OnItemReplace;
        // A replaced file needs the same dispatcher-marshalled refresh as an imported one.
        ReplaceItem.FileReplaced += OnFileImport;
        _localizationFactory = localizationFactory;
        _secureFolderStore.FoldersAdded += OnFolderImport;
        _secureFolderStore.ItemMoved += OnItemMoved;
        _secureFolderStore.DuplicateFileImported += OnDuplicateItemImported;
        _secureFolderStore.DuplicateFolderImported += OnDuplicateItemImported;
        // The dialog commands are built here, not injected, and share this view's import commands
        // and store.
        OpenFolderDialog = new OpenFolderDialogCommand(importFolderCommand, secureFolderStore);
        OpenFileDialog = new OpenFileDialogCommand(secureFolderStore, _modalService, importFileCommand);
        SecureFolderTutorial = new SecureFolderTutorialViewModel(tutorialFlagStore);
        // Loads the initial listing.
        UpdateItemsUI();
    }

    public IOpenFileDialogCommand OpenFileDialog { get; init; }
    public IOpenFolderDialogCommand OpenFolderDialog { get; init; }
    public IImportFileCommand ImportFile { get; init; }
    public IImportFolderCommand ImportFolder { get; init; }
    public IImportItemsCommand ImportItems { get; init; }
    public IReplaceItemCommand ReplaceItem { get; init; }
    public SecureFolderTutorialViewModel SecureFolderTutorial { get; init; }
    public Guid? CurrentFolderId => _secureFolderStore.CurrentFolderId;
    public string CurrentFolderName => _secureFolderStore.CurrentFolderName;
    /// <summary>
    /// True only at the root with no items; an empty subfolder does not count as an empty secure
    /// folder.
    /// </summary>
    public bool IsEmptySecureFolder => Items.Count == 0 && CurrentFolderId == null;

    private void OnItemMoved(Guid? id, Guid? targetFolderId, bool isFolder)
    {
        // Example: moving a file into the folder being viewed reloads the list to show it, while
        // moving one out removes its row. At the root both ids are null and compare equal.
        if (targetFolderId == CurrentFolderId)
        {
            this.UpdateUI();
            return;
        }

        // A null id matches no item, so nothing is removed.
        var item = Items.FirstOrDefault(item => id is not null && item.Id == id);
        if (item != null)
        {
            this.Items.Remove(item);
        }
    }

    /// <summary>
    /// Checks only folders in the current listing, with case-sensitive names, so "Docs" and "docs"
    /// do not clash.
    /// </summary>
    public bool CheckIfFolderWithNameExists(string name) => Items.Any(item => item.IsFolder && item.Name == name);

    /// <summary>
    /// Failures are logged and shown as an error notification, not rethrown. The list refreshes in
    /// both cases.
    /// </summary>
    public async Task CreateFolder(string name)
    {
        try
        {
            await _secureFolderStore.CreateFolder(name);
            _notificationService.Success(_localizationFactory.GetFolderCreatedSuccessMessage(name));
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
            _notificationService.Error(_localizationFactory.GetFolderNotCreatedErrorMessage(name));
        }
        finally
        {
            UpdateItemsUI();
        }
    }

    private void OnFileImport(SecureFolderItemViewModel file)
    {
        // The refresh is marshalled to the dispatcher, so this handler works from any thread.
        Application.Current.Dispatcher.Invoke(() =>
            UpdateItemsUI());
    }

    private void OnItemReplace()
    {
        UpdateItemsUI();
    }

    private void OnFolderImport(IEnumerable<SecureFolderItem> items)
    {
        this.UpdateItemsUI();
    }

    private void OnDuplicateItemImported(ItemInfo itemInfo)
    {
        // Duplicate folders are ignored here; only duplicate files open the replace dialog.
        if (itemInfo.IsFolder == false)
        {
            _modalService.OpenReplaceItemModal(itemInfo);
        }
    }

    protected override void OnOrderTable()
    {
        // Reordering reloads without raising the emptiness properties, since only the order
        // changes.
        this.Items = _secureFolderStore.GetItems(OrderColumn, IsOrderedByAsc, CurrentFolderId);
    }

    protected override void OnItemOpened()
    {
        // Opening an item changes the store's current folder, so the properties read from it are
        // raised for bindings.
        OnPropertyChanged(nameof(IsEmptyFolder));
        OnPropertyChanged(nameof(IsEmptySecureFolder));
        OnPropertyChanged(nameof(CurrentFolderId));
        OnPropertyChanged(nameof(CurrentFolderName));
    }

    protected override void UpdateUI()
    {
        Items = _secureFolderStore.GetItems(OrderColumn, IsOrderedByAsc, CurrentFolderId);
        OnPropertyChanged(nameof(IsEmptySecureFolder));
        OnPropertyChanged(nameof(IsEmptyFolder));
    }

    public override void Dispose()
    {
        base.Dispose();
        _secureFolderStore.DuplicateFileImported -= OnDuplicateItemImported;
        _secureFolderStore.DuplicateFolderImported -= OnDuplicateItemImported;
        _secureFolderStore.ItemMoved -= OnItemMoved;
        _secureFolderStore.FoldersAdded -= OnFolderImport;
        ImportFile.FileImported -= OnFileImport;
        ReplaceItem.FolderReplaceExecuted -= OnItemReplace;
        ReplaceItem.FileReplaceExecuted -= OnItemReplace;
        ReplaceItem.FileReplaced -= OnFileImport;
        // Returns the shared store to the root folder so the next view does not start inside this
        // one's subfolder.
        _secureFolderStore.GoToRootFolder();
    }
}
