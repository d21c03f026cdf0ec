/*
 * Lists the secure folder items whose names contain the search text, ignoring case. Items are
 * fetched with CreatedDate ordering. The search runs when the store raises Searched and runs again
 * when the table is reordered or an item is deleted. Deleting folders also removes their
 * descendants from the shown results.
 */
using AlvoNor.Commands.ItemCommands;
using AlvoNor.Infrastructure.Types;
using AlvoNor.Services;
using AlvoNor.Stores;

using BrariZo.Services;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace AlvoNor.ViewModels;

internal class SearchResultViewModel : SecureFolderViewModelBase
{
    private string _searchText = "";
    public SearchResultViewModel(IExportItemCommand exportItemCommand, IExportItemsCommand exportItemsCommand, IDeleteItemCommand deleteItemCommand, IDeleteItemsCommand deleteItemsCommand, IOpenItemCommand openItemCommand, IMoveItemsCommand moveItemCommand, ISecureFolderService secureFolderService, ISecureFolderStore secureFolderStore, IFileWatcherStore fileWatcherStore, IModalService modalService, INotificationService notificationService, ILogger logger) : base(exportItemCommand, exportItemsCommand, deleteItemCommand, deleteItemsCommand, openItemCommand, moveItemCommand, secureFolderService, secureFolderStore, fileWatcherStore, modalService, notificationService, logger)
    {
        _secureFolderStore.Searched += OnSearch;
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            _searchText = value;
            OnPropertyChanged(nameof(SearchText));
        }
    }

    protected override void OnItemDelete(SecureFolderItemViewModel item)
    {
        // Runs the search again before the base deletion handling, so the results match the store.
        OnSearch(SearchText);
        base.OnItemDelete(item);
    }
    protected override void OnItemsDelete(IEnumerable<SecureFolderItemViewModel> items)
    {
        // ToList takes a snapshot, because RemoveChildItems changes Items, which may be the
        // sequence passed in.
        foreach (var item in items.ToList())
        {
            if (item.IsFolder)
            {
                RemoveChildItems(item);
            }
        }

        base.OnItemsDelete(items);
    }

    private void OnSearch(string value)
    {
        SearchText = value;
        // Lowercasing both sides makes the match case-insensitive; for example, "rep" matches
        // "Report.pdf".
        var list = _secureFolderStore.GetItems(ColumnType.CreatedDate, true).Where(item => item.Name.ToLower().Contains(value.ToLower())).ToArray();
        Items = new ObservableCollection<SecureFolderItemViewModel>(list);
        UpdateItemsUI();
    }

    /// <summary>
    /// Reordering runs the search again, so results keep the CreatedDate ordering whatever column
    /// is chosen.
    /// </summary>
    protected override void OnOrderTable()
    {
        OnSearch(SearchText);
    }

    /// <summary>
    /// Left empty: results change only through OnSearch.
    /// </summary>
    protected override void UpdateUI()
    {
    }

    /// <summary>
    /// Removes every shown item whose FolderId is this folder's Id, then recurses into subfolders.
    /// Example: folder A holding folder B holding file c removes B, then c.
    /// </summary>
    private void RemoveChildItems(SecureFolderItemViewModel item)
    {
        foreach (var child in Items.ToList())
        {
            if (child.FolderId == item.Id)
            {
                // The removal runs on the dispatcher thread, the thread that owns the bound
                // collection.
                Application.Current.Dispatcher.Invoke(() => this.Items.Remove(child));
                if (child.IsFolder)
                {
                    RemoveChildItems(child);
                }
            }
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        // Unsubscribes so the store stops calling this view model after disposal.
        _secureFolderStore.Searched -= OnSearch;
    }
}
