/*
 * Adds no members to ICommand; it only gives this command its own type.
 */
using System.Windows.Input;

namespace AlvoNor.Commands.FolderCommands;

internal interface IOpenFolderDialogCommand : ICommand
{
}
