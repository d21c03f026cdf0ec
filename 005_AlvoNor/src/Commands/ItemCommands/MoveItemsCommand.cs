/*
 * Moves items through the secure folder store, using a MoveItemEventArgs that carries the item ids
 * and the target folder id. The store also decides whether the move is allowed.
 */
using Domain.Models;
using AlvoNor.Stores;
using System.Windows.Input;

namespace AlvoNor.Commands.ItemCommands
{
    internal class MoveItemsCommand : CommandBase, IMoveItemsCommand
    {
        private readonly ISecureFolderStore _secureFolderStore;
        public MoveItemsCommand(ISecureFolderStore secureFolderStore)
        {
            _secureFolderStore = secureFolderStore;
        }
        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, so WPF asks CanExecute again
        /// on its own after input events.
        /// </summary>
        public override event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public override bool CanExecute(object? parameter)
        {
            // A null parameter disables the command instead of failing the cast below.
            if (parameter is null)
            {
                return false;
            }

            MoveItemEventArgs args = (MoveItemEventArgs)parameter;
            return _secureFolderStore.CanMoveItems(args.Ids, args.TargetFolderId);
        }

        public override void Execute(object? parameter)
        {
            MoveItemEventArgs args = (MoveItemEventArgs)parameter;
            _secureFolderStore.MoveItems(args.Ids, args.TargetFolderId);
        }
    }
}
