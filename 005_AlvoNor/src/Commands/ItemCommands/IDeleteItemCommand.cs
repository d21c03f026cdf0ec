/*
 * Extends ICommand with ItemDeleting and ItemDeleted events, each carrying a single
 * SecureFolderItemViewModel.
 */
using System;
using AlvoNor.ViewModels;
using BrariZo.Models;
using System.Windows.Input;

namespace AlvoNor.Commands.ItemCommands;

internal interface IDeleteItemCommand:ICommand
{
    public event Action<SecureFolderItemViewModel> ItemDeleting;
    public event Action<SecureFolderItemViewModel> ItemDeleted;

}
