/*
 * Marker command type for opening a file dialog; it adds no members to ICommand.
 */
using System.Windows.Input;

namespace AlvoNor.Commands.ItemCommands;

internal interface IOpenFileDialogCommand : ICommand
{
}
