/*
 * Base view model for listing a secure folder's items. It holds the item collection, the
 * selection, and the sort column and direction, and it exposes commands that open rename, move and
 * delete modals or hand the selection to injected export, move and delete commands. Events from
 * the store, the service and those commands feed back into it: handlers edit Items and then raise
 * property-change notifications on the UI dispatcher. Subclasses do the sorting and reloading
 * through the OnOrderTable and OnItemOpened hooks and the abstract UpdateUI. Every event
 * subscribed in the constructor is removed in Dispose, so subscriptions have to be added and
 * removed in pairs.
 */
using AlvoNor.Commands;
using AlvoNor.Commands.ItemCommands;
using Domain.Models;
using AlvoNor.Infrastructure.Types;
using AlvoNor.Services;
using AlvoNor.Stores;
using AlvoNor.ViewModels.ModalViewModels;
using BrariZo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace AlvoNor.ViewModels;

internal abstract class SecureFolderViewModelBase : ViewModelBase
{
    /// <summary>
    /// Starts as an empty collection so IsEmptyFolder, SelectedItems and AnyItemSelected can be
    /// read before any items are loaded.
    /// </summary>
    private ObservableCollection<SecureFolderItemViewModel> _items = new ObservableCollection<SecureFolderItemViewModel>();
    protected readonly ISecureFolderStore _secureFolderStore;
    protected readonly INotificationService _notificationService;
    private readonly ISecureFolderService _secureFolderService;
    protected readonly IFileWatcherStore _fileWatcherStore;
    protected readonly ILogger _logger;
    protected readonly IModalService _modalService;
    private ICommand _selectItem;
    private ICommand _orderTable;
    public ICommand _openRenameItemModal;
    public ICommand _openMoveItemsModal;
    public ICommand _openMoveItemModal;
    private ICommand _openDeleteItemsModal;
    private ICommand _openDeleteItemModal;
    private ICommand _exportSelectedItems;
    private ICommand _moveSelectedItems;
    private ICommand _watchItem;
    private ICommand _stopWatchingItem;
    private SecureFolderItemViewModel _selectedItem;
    /// <summary>
    /// Flipped on every OrderTable call, even when the column changes, so it holds the direction
    /// the next sort should use.
    /// </summary>
    private bool _isOrderedByAsc;
    private ColumnType _orderColumn;
    public IMoveItemsCommand MoveItem { get; init; }
    public IExportItemCommand ExportItem { get; init; }
    public IExportItemsCommand ExportItems { get; init; }
    public IDeleteItemCommand DeleteItem { get; init; }
    public IDeleteItemsCommand DeleteItems { get; init; }
    public IOpenItemCommand OpenItem { get; init; }
    /// <summary>
    /// Each command getter creates its RelayCommand on first read and returns that same instance on
    /// every later read.
    /// </summary>
    public ICommand SelectItem => _selectItem ??= new RelayCommand(OnSelectItem);
    public ICommand OrderTable => _orderTable ??= new RelayCommand(OnOrderTable);
    public ICommand OpenRenameItemModal => _openRenameItemModal ??= new RelayCommand(OnRenameItemModalOpened);
    public ICommand OpenMoveItemsModal => _openMoveItemsModal ??= new RelayCommand(OnMoveItemsModalOpened);
    public ICommand OpenMoveItemModal => _openMoveItemModal ??= new RelayCommand(OnMoveItemModalOpened);
    public ICommand OpenDeleteItemsModal => _openDeleteItemsModal ??= new RelayCommand(OnDeleteItemsModalOpened);
    public ICommand OpenDeleteItemModal => _openDeleteItemModal ??= new RelayCommand(OnDeleteItemModalOpened);
    /// <summary>
    /// Marks the clicked item as selected before exporting, so the export covers the whole
    /// selection including that item. It can only run while more than one item is selected and the
    /// clicked item is among them.
    /// </summary>
    public ICommand ExportSelectedItems => _exportSelectedItems ??= new RelayCommand((object item) =>
    {
        (item as SecureFolderItemViewModel).IsSelected = true;
        ExportItems.Execute(SelectedItems);

    }, (object item) =>
    {
        SecureFolderItemViewModel itemViewModel = (SecureFolderItemViewModel)item;
        return SelectedItems.Count() > 1 && SelectedItems.Any((i) => i.Id == itemViewModel.Id);
    });
    public ICommand MoveSelectedItems => _moveSelectedItems ??= new RelayCommand((object param) =>
    {
        // The parameter is the nullable destination folder id. Both delegates build the same id
        // list, so CanExecute judges exactly what Execute would send.
        Guid? id = (Guid?)param;
        MoveItemEventArgs moveItemEventArgs = new MoveItemEventArgs(SelectedItems.Select(i => i.Id).ToArray(), id);
        MoveItem.Execute(moveItemEventArgs);
    }, (object param) =>
    {
        Guid? id = (Guid?)param;
        MoveItemEventArgs moveItemEventArgs = new MoveItemEventArgs(SelectedItems.Select(i => i.Id).ToArray(), id);
        return MoveItem.CanExecute(moveItemEventArgs);
    });
    /// <summary>
    /// The parameter is a file path passed straight to the file watcher store; StopWatchingItem
    /// below does the same to stop watching.
    /// </summary>
    public ICommand WatchItem => _watchItem ??= new RelayCommand((path) =>
    {
        _fileWatcherStore.WatchFile((string)path);
    });
    public ICommand StopWatchingItem => _stopWatchingItem ??= new RelayCommand((path) =>
    {
        _fileWatcherStore.StopWatchingFile((string)path);

    });
    public SecureFolderItemViewModel SelectedItem
    {
        get { return _selectedItem; }
        set
        {
            _selectedItem = value;
            // Resets ActionsOpened on each newly selected item; assigning null only clears the
            // selection and notifies.
            if (value != null)
            {
                SelectedItem.ActionsOpened = false;
            }
            OnPropertyChanged("SelectedItem");
        }
    }
    public bool IsOrderedByAsc
    {
        get { return _isOrderedByAsc; }
        set
        {
            _isOrderedByAsc = value;
            OnPropertyChanged("IsOrderedByAsc");
        }
    }
    public ColumnType OrderColumn
    {
        get
        {
            return _orderColumn;
        }
        set
        {
            _orderColumn = value;
            OnPropertyChanged("OrderColumn");
            // The three IsOrderedBy flags are derived from _orderColumn and have no setters, so
            // the column setter raises their notifications as well.
            OnPropertyChanged("IsOrderedByName");
            OnPropertyChanged("IsOrderedByCreatedDate");
            OnPropertyChanged("IsOrderedByFileSize");
        }
    }
    public bool IsOrderedByName => _orderColumn == ColumnType.Name;
    public bool IsOrderedByCreatedDate => _orderColumn == ColumnType.CreatedDate;
    public bool IsOrderedByFileSize => _orderColumn == ColumnType.FileSize;
    /// <summary>
    /// Computed on every read, so it has to be notified explicitly whenever Items changes, which
    /// UpdateItemsUI does.
    /// </summary>
    public bool IsEmptyFolder => Items.Count == 0;
    public ObservableCollection<SecureFolderItemViewModel> Items
    {
        get => _items;
        set
        {
            _items = value;
            OnPropertyChanged("Items");
        }
    }
    public SecureFolderViewModelBase(IExportItemCommand exportItemCommand, IExportItemsCommand exportItemsCommand, IDeleteItemCommand deleteItemCommand, IDeleteItemsCommand deleteItemsCommand, IOpenItemCommand openItemCommand, IMoveItemsCommand moveItemCommand, ISecureFolderService secureFolderService, ISecureFolderStore secureFolderStore, IFileWatcherStore fileWatcherStore, IModalService modalService, INotificationService notificationService, ILogger logger)
    {
        _secureFolderService = secureFolderService;
        _notificationService = notificationService;
        _secureFolderStore = secureFolderStore;
        _fileWatcherStore = fileWatcherStore;
        _modalService = modalService;
        _logger = logger;
        DeleteItem = deleteItemCommand;
        DeleteItems = deleteItemsCommand;
        OpenItem = openItemCommand;
        ExportItem = exportItemCommand;
        ExportItems = exportItemsCommand;
        MoveItem = moveItemCommand;

        // Every handler attached here is removed in Dispose. A subscription added without a
        // matching removal leaves this view model reachable from the event source after disposal.
        OpenItem.ItemOpened += OnItemOpened;
        DeleteItem.ItemDeleted += OnItemDelete;
        DeleteItems.Deleted += OnItemsDelete;

        _secureFolderStore.SecureFolderUnlocked += UpdateItemsUI;
        _secureFolderStore.ItemsChanged += UpdateItemsUI;
        _secureFolderStore.CurrentFolderChanged += UpdateSelectedItemsUI;
        _secureFolderService.FileChanged += OnFileChanged;
    }
    /// <summary>
    /// Both sizes are ignored: any file change re-runs the subclass sort on the UI dispatcher.
    /// </summary>
    private void OnFileChanged(long oldSize, long newSize)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            OnOrderTable();
        });
    }
    private void OnSelectItem(object i)
    {
        (i as SecureFolderItemViewModel).Toggle(1, () =>
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                OnPropertyChanged("AnyItemSelected");
                OnPropertyChanged("SelectedItems");
            });
        });
    }
    /// <summary>
    /// The column comes from the command parameter, and the direction alternates on every call.
    /// With IsOrderedByAsc false, clicking Name sets it true; clicking CreatedDate next sets it
    /// false even though the column changed.
    /// </summary>
    private void OnOrderTable(object type)
    {
        OrderColumn = (ColumnType)type;
        IsOrderedByAsc = !IsOrderedByAsc;
        OnOrderTable();
    }
    /// <summary>
    /// Empty by default; subclasses override it to re-sort Items using OrderColumn and
    /// IsOrderedByAsc.
    /// </summary>
    protected virtual void OnOrderTable()
    {

    }
    public IEnumerable<SecureFolderItemViewModel> SelectedItems
    {
        get
        {
            // Each read filters _items again and returns a new list, so a caller that enumerates
            // the result while removing from Items is working on a copy.
            return _items.Where(i => i.IsSelected).ToList();
        }
    }
    public bool AnyItemSelected
    {
        get
        {
            return _items.Any((i) => i.IsSelected);
        }
        // The setter ignores its value and only raises the notification, because the result is
        // always computed from the items.
        set
        {
            OnPropertyChanged("AnyItemSelected");
        }
    }
    private void OnDeleteItemsModalOpened(object obj)
    {
        // With zero items selected nothing happens, with one the single-item delete modal opens,
        // and with two or more the multi-item modal opens.
        int count = SelectedItems.Count();
        if (count == 0)
        {
            return;
        }
        if (count == 1)
        {
            _modalService.OpenDeleteItemModal(SelectedItems.First());
            return;
        }
        _modalService.OpenDeleteItemsModal(SelectedItems);
    }
    private void OnDeleteItemModalOpened(object item)
    {
        SelectedItem = (SecureFolderItemViewModel)item;
        _modalService.OpenDeleteItemModal(SelectedItem);
    }
    private void OnMoveItemsModalOpened(object item)
    {
        // Uses the same three-way split as delete, based on the count of selected ids. With
        // exactly one id, that item is also made SelectedItem before its modal opens.
        Guid[] ids = SelectedItems.Select(e => e.Id).ToArray();

        if (ids.Length == 0)
        {
            return;
        }
        if (ids.Length == 1)
        {
            SelectedItem = SelectedItems.First((f) => f.Id == ids[0]);
            _modalService.OpenMoveItemModal(SelectedItem.Id);
            return;
        }
        _modalService.OpenMoveItemsModal(ids);
    }
    private void OnMoveItemModalOpened(object item)
    {
        // The single-item modal commands take the item from the parameter and make it SelectedItem
        // before opening the modal for it.
        SelectedItem = (SecureFolderItemViewModel)item;
        _modalService.OpenMoveItemModal(SelectedItem.Id);
    }
    private void OnRenameItemModalOpened(object item)
    {
        SelectedItem = (SecureFolderItemViewModel)item;
        _modalService.OpenRenameItemModal(SelectedItem);
    }
    protected virtual void OnItemDelete(SecureFolderItemViewModel item)
    {
        // Removing the item can change IsEmptyFolder and the selection, so both sets of
        // notifications follow.
        Items.Remove(item);
        UpdateSelectedItemsUI();
        UpdateItemsUI();
    }
    private void UpdateSelectedItemsUI()
    {
        // The notification is queued from a worker task back onto the dispatcher. When this is
        // called inside UpdateItemsUI's Invoke, the notification is therefore raised after that
        // block finishes rather than nested within it.
        _ = System.Threading.Tasks.Task.Run(() =>
         {
             Application.Current.Dispatcher.Invoke(() =>
             {
                 OnPropertyChanged("SelectedItems");
                 OnPropertyChanged("AnyItemSelected");
             });
         });
    }
    protected virtual void OnItemsDelete(IEnumerable<SecureFolderItemViewModel> items)
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            // Copied with ToList so removing from Items cannot break the loop when items is itself
            // a query over Items.
            foreach (SecureFolderItemViewModel item in items.ToList())
            {
                Items.Remove(item);
            }
            UpdateItemsUI();
        });
    }
    private void OnItemOpened(Guid? id)
    {
        // Replaces the whole collection with the store's items for the opened id, requested in the
        // current sort column and direction; the Items setter raises the notification.
        Items = _secureFolderStore.GetItems(OrderColumn, IsOrderedByAsc, id);
        OnItemOpened();
    }
    protected virtual void OnItemOpened()
    {

    }
    protected void UpdateItemsUI()
    {
        // Runs on the dispatcher so that handlers can notify bound properties from whatever thread
        // the event arrives on; subclasses then refresh their own state in UpdateUI.
        Application.Current.Dispatcher.Invoke(() =>
        {
            OnPropertyChanged("IsEmptyFolder");
            OnPropertyChanged("Items");
            UpdateSelectedItemsUI();
            UpdateUI();
        });
    }
    protected abstract void UpdateUI();
    /// <summary>
    /// Detaches exactly the handlers attached in the constructor.
    /// </summary>
    public override void Dispose()
    {
        OpenItem.ItemOpened -= OnItemOpened;
        DeleteItem.ItemDeleted -= OnItemDelete;
        DeleteItems.Deleted -= OnItemsDelete;

        _secureFolderStore.SecureFolderUnlocked -= UpdateItemsUI;
        _secureFolderStore.ItemsChanged -= UpdateItemsUI;
        _secureFolderStore.CurrentFolderChanged -= UpdateSelectedItemsUI;

        _secureFolderService.FileChanged -= OnFileChanged;
    }
}
