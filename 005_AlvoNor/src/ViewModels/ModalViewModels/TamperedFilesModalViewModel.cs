using System.Collections.Generic;
using AlvoNor.Stores;
using BrariZo.Models;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Informs which stored files failed their integrity check.
/// </summary>
class TamperedFilesModalViewModel : ModalViewModelBase
{
    public TamperedFilesModalViewModel(IModalStack modalStack) : base(modalStack)
    {
    }

    public List<SecureFolderItem> TamperedFiles { get; set; } = new();
}
