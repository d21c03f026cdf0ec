/*
 * Confirms deleting several items. The caller sets SelectedItems, and the view shows Count and a
 * fixed Title. DeleteItems closes the modal and passes the same sequence to the shared delete
 * command.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Commands.ItemCommands;
using AlvoNor.Stores;
using BrariZo.Factories;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Asks to confirm deleting the selected items; confirming runs the shared DeleteItemsCommand.
/// </summary>
class DeleteItemsModalViewModel : ModalViewModelBase
{
    private readonly IDeleteItemsCommand _deleteItemsCommand;
    private readonly ILocalizationFactory _localizationFactory;
    /// <summary>
    /// The sequence starts empty, so Count reads 0 until SelectedItems is set.
    /// </summary>
    private IEnumerable<SecureFolderItemViewModel> _selectedItems = Enumerable.Empty<SecureFolderItemViewModel>();
    private ICommand _deleteItems;

    public DeleteItemsModalViewModel(IModalStack modalStack, IDeleteItemsCommand deleteItemsCommand,
        ILocalizationFactory localizationFactory) : base(modalStack)
    {
        _deleteItemsCommand = deleteItemsCommand;
        _localizationFactory = localizationFactory;
    }

    public IEnumerable<SecureFolderItemViewModel> SelectedItems
    {
        get => _selectedItems;
        set
        {
            _selectedItems = value;
            OnPropertyChanged(nameof(SelectedItems));
            // Count is derived from the sequence, so its change is raised along with it.
            OnPropertyChanged(nameof(Count));
        }
    }

    /// <summary>
    /// Count() walks the sequence on every read, so a lazy query passed in is evaluated again each
    /// time.
    /// </summary>
    public int Count => _selectedItems.Count();

    public string Title => _localizationFactory.GetDeleteItems();

    public ICommand DeleteItems => _deleteItems ??= new RelayCommand(parameter =>
    {
        CloseModal.Execute(parameter);
        _deleteItemsCommand.Execute(SelectedItems);
    });
}
