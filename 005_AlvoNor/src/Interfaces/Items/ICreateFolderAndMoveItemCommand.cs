/*
 * Marker command type for creating a folder and moving items into it; it adds no members to
 * ICommand.
 */
using System.Windows.Input;

namespace AlvoNor.Interfaces.Items;

internal interface ICreateFolderAndMoveItemCommand : ICommand
{
}
