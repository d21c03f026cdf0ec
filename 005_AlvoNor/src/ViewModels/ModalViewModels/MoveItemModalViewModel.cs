/*
 * Drives the move dialog for one or more items. The caller sets ItemEventArgs with the item ids,
 * and the user picks a target from FolderTree through SelectFolder. After the confirm step,
 * MoveItems closes the modal and passes the ids and target to the shared move command, whose
 * CanExecute also decides whether the move is allowed. A second path takes a new folder name,
 * checks it against the first item's parent folder, and hands the ids and name to the
 * create-and-move command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Commands.ItemCommands;
using AlvoNor.Interfaces.Items;
using AlvoNor.Stores;
using BrariZo.Factories;
using Domain.Models;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Moves one or more items: offers the folder tree (null target is the root), asks to confirm, and
/// runs the shared MoveItemsCommand. It can also create a new folder beside the items and move them
/// into it.
/// </summary>
class MoveItemModalViewModel : ModalViewModelBase
{
    private readonly ISecureFolderStore _secureFolderStore;
    private readonly IMoveItemsCommand _moveItemsCommand;
    private readonly ICreateFolderAndMoveItemCommand _createFolderAndMoveItemCommand;
    private readonly ILocalizationFactory _localizationFactory;
    private MoveItemEventArgs _itemEventArgs;
    private Guid? _targetFolderId;
    private string _targetFolderName = "";
    private bool _isConfirmOpen;
    private bool _isCreateFolderOpen;
    private string _newFolderName = "";
    private ICommand _selectFolder;
    private ICommand _openConfirm;
    private ICommand _closeConfirm;
    private ICommand _moveItems;
    private ICommand _openCreateFolder;
    private ICommand _closeCreateFolder;
    private ICommand _createFolderAndMoveItems;

    public MoveItemModalViewModel(IModalStack modalStack, ISecureFolderStore secureFolderStore, IMoveItemsCommand moveItemsCommand,
        ICreateFolderAndMoveItemCommand createFolderAndMoveItemCommand, ILocalizationFactory localizationFactory) : base(modalStack)
    {
        _secureFolderStore = secureFolderStore;
        _moveItemsCommand = moveItemsCommand;
        _createFolderAndMoveItemCommand = createFolderAndMoveItemCommand;
        _localizationFactory = localizationFactory;
        // The tree is read once here and copied into a list, so the list does not pick up folders
        // added or removed while the modal is open.
        FolderTree = _secureFolderStore.GetFolderTree(null, _secureFolderStore.CurrentFolderId).ToList();
    }

    public MoveItemEventArgs ItemEventArgs
    {
        get => _itemEventArgs;
        set
        {
            _itemEventArgs = value;
            OnPropertyChanged(nameof(ItemEventArgs));
            OnPropertyChanged(nameof(Title));
        }
    }

    public string Title
    {
        get
        {
            // With no args or with several ids, the plural title is used. With exactly one id the
            // item is looked up, and an id the store does not know gets the file title.
            if (_itemEventArgs == null || _itemEventArgs.Ids.Length > 1)
            {
                return _localizationFactory.GetMoveItems();
            }
            var item = _secureFolderStore.GetSecureFolderItemById(_itemEventArgs.Ids[0]);
            return _localizationFactory.GetMoveItem(item?.IsFolder ?? false);
        }
    }

    public IEnumerable<NavFolderModel> FolderTree { get; }

    public Guid? TargetFolderId
    {
        get => _targetFolderId;
        // Set only through SelectFolder; null means the root.
        private set
        {
            _targetFolderId = value;
            OnPropertyChanged(nameof(TargetFolderId));
        }
    }

    /// <summary>Empty for the root.</summary>
    public string TargetFolderName
    {
        get => _targetFolderName;
        private set
        {
            _targetFolderName = value;
            OnPropertyChanged(nameof(TargetFolderName));
        }
    }

    public bool IsConfirmOpen
    {
        get => _isConfirmOpen;
        set
        {
            _isConfirmOpen = value;
            OnPropertyChanged(nameof(IsConfirmOpen));
        }
    }

    public bool IsCreateFolderOpen
    {
        get => _isCreateFolderOpen;
        set
        {
            _isCreateFolderOpen = value;
            OnPropertyChanged(nameof(IsCreateFolderOpen));
        }
    }

    public string NewFolderName
    {
        get => _newFolderName;
        set
        {
            _newFolderName = value;
            OnPropertyChanged(nameof(NewFolderName));
            // The error text depends on the name, so bindings to it are refreshed too.
            OnPropertyChanged(nameof(NewFolderNameError));
        }
    }

    /// <summary>The folder is created beside the first item, so the name is checked there.</summary>
    public string NewFolderNameError
    {
        get
        {
            if (string.IsNullOrWhiteSpace(NewFolderName) || _itemEventArgs == null)
            {
                return "";
            }
            // The parent is the first item's RootFolderId. If that item is not found, or the
            // lookup yields null, the current folder is used instead.
            var parentId = _secureFolderStore.GetSecureFolderItemById(_itemEventArgs.Ids[0])?.RootFolderId ?? _secureFolderStore.CurrentFolderId;
            // The name is checked trimmed, as it will be created, so "  Taxes " is checked as
            // "Taxes". An empty result means the name is accepted, and CreateFolderAndMoveItems
            // relies on that.
            return _secureFolderStore.CheckFolderName(NewFolderName.Trim(), parentId);
        }
    }

    /// <summary>The parameter is the chosen NavFolderModel, or null for the root.</summary>
    public ICommand SelectFolder => _selectFolder ??= new RelayCommand(parameter =>
    {
        // Any parameter that is not a NavFolderModel, null included, selects the root with an
        // empty name.
        var folder = parameter as NavFolderModel;
        TargetFolderId = folder?.Id;
        TargetFolderName = folder?.Name ?? "";
    });

    /// <summary>
    /// The confirm step opens only when a move to the current target would be allowed.
    /// </summary>
    public ICommand OpenConfirm => _openConfirm ??= new RelayCommand(_ => IsConfirmOpen = true, _ => CanMove());

    public ICommand CloseConfirm => _closeConfirm ??= new RelayCommand(_ => IsConfirmOpen = false);

    public ICommand MoveItems => _moveItems ??= new RelayCommand(parameter =>
    {
        // The args are built before the modal closes, from the ids and the target chosen in this
        // dialog.
        var args = new MoveItemEventArgs(_itemEventArgs.Ids, TargetFolderId);
        CloseModal.Execute(parameter);
        _moveItemsCommand.Execute(args);
    }, _ => CanMove());

    public ICommand OpenCreateFolder => _openCreateFolder ??= new RelayCommand(_ =>
    {
        // The name is cleared on each open, so text typed earlier does not carry over.
        NewFolderName = "";
        IsCreateFolderOpen = true;
    });

    public ICommand CloseCreateFolder => _closeCreateFolder ??= new RelayCommand(_ => IsCreateFolderOpen = false);

    public ICommand CreateFolderAndMoveItems => _createFolderAndMoveItems ??= new RelayCommand(parameter =>
    {
        // This runs only for a non-blank name with no error, so the trimmed name passed here is
        // never empty.
        var args = new CreateFolderAndMoveItemEventArgs(_itemEventArgs.Ids, NewFolderName.Trim());
        CloseModal.Execute(parameter);
        _createFolderAndMoveItemCommand.Execute(args);
    }, _ => _itemEventArgs != null && !string.IsNullOrWhiteSpace(NewFolderName) && string.IsNullOrEmpty(NewFolderNameError));

    /// <summary>
    /// Defers to the move command's own CanExecute with the same ids and target, so both buttons
    /// follow one rule.
    /// </summary>
    private bool CanMove() =>
        _itemEventArgs != null && _moveItemsCommand.CanExecute(new MoveItemEventArgs(_itemEventArgs.Ids, TargetFolderId));
}
