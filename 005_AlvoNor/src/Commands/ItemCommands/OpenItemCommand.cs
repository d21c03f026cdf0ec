/*
 * Opens whatever the user activates. A null parameter returns the store to the root folder, a
 * folder entity becomes the store's current folder, and the store opens a file entity. ItemOpened
 * is raised with the folder id, or with null for the root, but never for a file. Any exception is
 * logged and swallowed.
 */
using Domain.Models;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using BrariZo.Services;
using System.Windows.Input;

namespace AlvoNor.Commands.ItemCommands
{
    internal class OpenItemCommand : IOpenItemCommand
    {
        private readonly ISecureFolderStore _secureFolderStore;
        private readonly ILogger _logger;

        public OpenItemCommand(ISecureFolderStore secureFolderStore, ILogger logger)
        {
            _secureFolderStore = secureFolderStore;
            _logger = logger;
        }

        public event Action<Guid?>? ItemOpened;

        /// <summary>
        /// This is tied to CommandManager.RequerySuggested, although CanExecute always returns
        /// true.
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object? parameter)
        {
            return true;
        }

        public void Execute(object? parameter)
        {
            try
            {
                if (parameter is null)
                {
                    _secureFolderStore.GoToRootFolder();
                    ItemOpened?.Invoke(null);
                    return;
                }

                // A non-null parameter must be an EntityModel, and its IsFolder flag picks the
                // branch.
                EntityModel entity = (EntityModel)parameter;

                if (entity.IsFolder)
                {
                    _secureFolderStore.SetCurrentFolder(entity.Id, entity.Name);
                }
                else
                {
                    // A file must also be a SecureFolderItemViewModel; it is told of the double click
                    // (so its pending single-click toggle is skipped) before the store opens it.
                    SecureFolderItemViewModel itemVM = (SecureFolderItemViewModel)parameter;
                    itemVM.Toggle(2, null);
                    _secureFolderStore.OpenFile(entity.Id);
                    // Returning here keeps ItemOpened from firing for a file, since the current
                    // folder has not changed.
                    return;
                }

                ItemOpened?.Invoke(entity.Id);
            }
            catch (Exception ex)
            {
                // Failures, including a failed cast, are only logged, and the user sees no
                // message.
                _logger.Log(ex);
            }
        }
    }
}
