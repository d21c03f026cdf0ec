/*
 * Marker command type for exporting a single item; it adds no members to ICommand.
 */
using System.Windows.Input;

namespace AlvoNor.Commands.ItemCommands;

internal interface IExportItemCommand : ICommand
{
}
