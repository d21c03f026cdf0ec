/*
 * Imports one file into the secure folder store in the background and announces the resulting view
 * model through FileImported. Execute casts its parameter to ItemInfo on the calling thread, then
 * awaits the store's ImportFile on a thread-pool task, so FileImported subscribers run on that
 * pool thread rather than the UI thread.
 */
using Domain.Exceptions;
using Domain.Models;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using BrariZo.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlvoNor.Commands.ItemCommands
{
    internal class ImportFileCommand : IImportFileCommand
    {
        private readonly ISecureFolderStore _secureFolderStore;
        private readonly INotificationService _notificationService;
        private readonly ILogger _logger;

        public ImportFileCommand(ISecureFolderStore secureFolderStore, INotificationService notificationService, ILogger logger)
        {
            _notificationService = notificationService;
            _secureFolderStore = secureFolderStore;
            _logger = logger;
        }

        public event Action<SecureFolderItemViewModel> FileImported;
        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested lets WPF re-query CanExecute on its own
        /// triggers, but CanExecute always returns true.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The cast happens before Task.Run, so a parameter that is not an ItemInfo throws to
            // the caller instead of reaching the catch blocks below.
            ItemInfo fileInfo = (ItemInfo)parameter;
            Task.Run(async () =>
            {
                try
                {
                    var secureFolderItemViewModel = await _secureFolderStore.ImportFile(fileInfo);
                    FileImported(secureFolderItemViewModel);
                }
                catch (ItemAlreadyExistsException e)
                {
                    _logger.Log(e);
                }
                catch (UnauthorizedAccessException)
                {
                    // Access denial and cancellation end the import silently, without logging,
                    // unlike the duplicate and general cases.
                    return;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception e)
                {
                    _logger.Log(e);
                    return;
                }
            });
        }
    }
}
