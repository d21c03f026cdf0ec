/*
 * Extends ICommand with file and folder replacement events: FileReplaced carries one item view
 * model, FolderReplaced a list of models, and both Executed events carry nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AlvoNor.ViewModels;
using BrariZo.Models;

namespace AlvoNor.Commands.ItemCommands;

internal interface IReplaceItemCommand:ICommand
{
    public event Action<SecureFolderItemViewModel> FileReplaced;
    public event Action FileReplaceExecuted;
    public event Action<List<SecureFolderItem>> FolderReplaced;
    public event Action FolderReplaceExecuted;
}
