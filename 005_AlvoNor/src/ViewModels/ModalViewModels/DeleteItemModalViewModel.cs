/*
 * Confirms deleting a single item. The caller sets SelectedItem, which also refreshes the
 * folder-or-file Title. DeleteItem closes the modal and hands the item to the shared delete
 * command.
 */
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Commands.ItemCommands;
using AlvoNor.Stores;
using BrariZo.Factories;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Asks to confirm deleting one item; confirming runs the shared DeleteItemCommand.
/// </summary>
class DeleteItemModalViewModel : ModalViewModelBase
{
    private readonly IDeleteItemCommand _deleteItemCommand;
    private readonly ILocalizationFactory _localizationFactory;
    private SecureFolderItemViewModel _selectedItem;
    private ICommand _deleteItem;

    public DeleteItemModalViewModel(IModalStack modalStack, IDeleteItemCommand deleteItemCommand,
        ILocalizationFactory localizationFactory) : base(modalStack)
    {
        _deleteItemCommand = deleteItemCommand;
        _localizationFactory = localizationFactory;
    }

    public SecureFolderItemViewModel SelectedItem
    {
        get => _selectedItem;
        set
        {
            // Title depends on this value, so its change is raised as well.
            _selectedItem = value;
            OnPropertyChanged(nameof(SelectedItem));
            OnPropertyChanged(nameof(Title));
        }
    }

    /// <summary>
    /// A null SelectedItem falls through to the file title.
    /// </summary>
    public string Title => SelectedItem != null && SelectedItem.IsFolder
        ? _localizationFactory.GetDeleteFolder()
        : _localizationFactory.GetDeleteFile();

    public ICommand DeleteItem => _deleteItem ??= new RelayCommand(parameter =>
    {
        // The modal is popped before the delete runs, so the command works with no confirmation
        // dialog left open.
        CloseModal.Execute(parameter);
        _deleteItemCommand.Execute(SelectedItem);
    });
}
