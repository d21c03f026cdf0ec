/*
 * Resolves a name clash during an import. The caller sets DuplicateItemInfo, which also refreshes
 * the folder-or-file Title. ReplaceItem closes the modal and passes the same info to the shared
 * replace command; closing without it keeps the stored item.
 */
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Commands.ItemCommands;
using AlvoNor.Stores;
using BrariZo.Factories;
using Domain.Models;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// An import met an item with the same name: replacing runs the shared ReplaceItemCommand,
/// cancelling keeps the stored item.
/// </summary>
class ReplaceItemModalViewModel : ModalViewModelBase
{
    private readonly IReplaceItemCommand _replaceItemCommand;
    private readonly ILocalizationFactory _localizationFactory;
    private ItemInfo _duplicateItemInfo;
    private ICommand _replaceItem;

    public ReplaceItemModalViewModel(IModalStack modalStack, IReplaceItemCommand replaceItemCommand,
        ILocalizationFactory localizationFactory) : base(modalStack)
    {
        _replaceItemCommand = replaceItemCommand;
        _localizationFactory = localizationFactory;
    }

    public ItemInfo DuplicateItemInfo
    {
        get => _duplicateItemInfo;
        set
        {
            _duplicateItemInfo = value;
            OnPropertyChanged(nameof(DuplicateItemInfo));
            // Title reads DuplicateItemInfo, so its change is raised along with it.
            OnPropertyChanged(nameof(Title));
        }
    }

    /// <summary>
    /// A null DuplicateItemInfo gets the file title.
    /// </summary>
    public string Title => DuplicateItemInfo != null && DuplicateItemInfo.IsFolder
        ? _localizationFactory.GetReplaceFolder()
        : _localizationFactory.GetReplaceFile();

    public ICommand ReplaceItem => _replaceItem ??= new RelayCommand(parameter =>
    {
        // The modal is popped first, so the replace command runs with the dialog already gone.
        CloseModal.Execute(parameter);
        _replaceItemCommand.Execute(DuplicateItemInfo);
    });
}
