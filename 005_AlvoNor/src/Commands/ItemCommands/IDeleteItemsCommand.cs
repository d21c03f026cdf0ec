/*
 * Extends ICommand with a parameterless Deleting event and a Deleted event carrying the whole
 * batch of item view models.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AlvoNor.ViewModels;

namespace AlvoNor.Commands.ItemCommands;

internal interface IDeleteItemsCommand : ICommand
{
    public event Action Deleting;
    public event Action<IEnumerable<SecureFolderItemViewModel>> Deleted;

}
