/*
 * Extends ICommand with an ItemOpened event whose Guid argument is nullable.
 */
using System;
using System.Windows.Input;

namespace AlvoNor.Commands.ItemCommands;

internal interface IOpenItemCommand : ICommand
{
    public event Action<Guid?> ItemOpened;
}
