/*
 * Extends ICommand with a FileImported event carrying the imported item's view model.
 */
using System;
using System.Windows.Input;
using AlvoNor.ViewModels;

namespace AlvoNor.Commands.ItemCommands;

internal interface IImportFileCommand : ICommand
{
    public event Action<SecureFolderItemViewModel> FileImported;

}
