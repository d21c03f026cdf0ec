/*
 * A marker ICommand type that the container maps to ImportFolderCommand.
 */
using System.Windows.Input;

namespace AlvoNor.Commands.FolderCommands;

internal interface IImportFolderCommand : ICommand
{
}
