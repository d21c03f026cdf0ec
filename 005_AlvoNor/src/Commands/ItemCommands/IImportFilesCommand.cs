/*
 * FileImported here carries a SecureFolderItem model rather than a view model, unlike
 * IImportFileCommand.
 */
using System;
using System.Windows.Input;
using BrariZo.Models;

namespace AlvoNor.Commands.ItemCommands;

internal interface IImportFilesCommand : ICommand
{
    public event Action<SecureFolderItem> FileImported;

}
