using System.Collections.Generic;
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Stores;
using BrariZo.Services;
using L8P8Data.Models;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Lists the uploads a crash or lock interrupted; acknowledging it empties the import queue so the
/// list is not shown again.
/// </summary>
class FailedUploadFilesModalViewModel : ModalViewModelBase
{
    private readonly ISecureFolderService _secureFolderService;
    private ICommand _confirm;

    public FailedUploadFilesModalViewModel(IModalStack modalStack, ISecureFolderService secureFolderService) : base(modalStack)
    {
        _secureFolderService = secureFolderService;
    }

    public List<QueuedItem> QueuedItems { get; set; } = new();

    public ICommand Confirm => _confirm ??= new RelayCommand(parameter =>
    {
        _secureFolderService.ClearQueuedItems();
        CloseModal.Execute(parameter);
    });
}
