/*
 * Lets the user pick several files and imports them into the secure folder store, raising
 * FileImported for each stored item as the store yields it. The dialog runs synchronously on the
 * calling thread, then the async stream from ImportFiles is consumed on a thread-pool task, so
 * FileImported handlers run off the UI thread.
 */
using Domain.Exceptions;
using AlvoNor.Stores;
using BrariZo.Factories;
using BrariZo.Models;
using BrariZo.Services;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlvoNor.Commands.ItemCommands
{
    internal class ImportFilesCommand : IImportFilesCommand
    {
        private readonly ISecureFolderStore _secureFolderStore;
        private readonly INotificationService _notificationService;
        private readonly ILogger _logger;
        private readonly ILocalizationFactory _localizationFactory;

        public ImportFilesCommand(ISecureFolderStore secureFolderStore, INotificationService notificationService, ILogger logger, ILocalizationFactory localizationFactory)
        {
            _notificationService = notificationService;
            _secureFolderStore = secureFolderStore;
            _logger = logger;
            _localizationFactory = localizationFactory;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
        public event Action<SecureFolderItem> FileImported;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            // ShowDialog returns a nullable bool; false or null (dialog closed or cancelled) ends
            // the command before any import work starts.
            if (openFileDialog.ShowDialog() != true)
                return;

            Task.Run(async () =>
            {
                try
                {
                    // Items are reported one by one, so if a later file throws, the files already
                    // yielded have been announced and the loop stops at that point.
                    await foreach (var file in _secureFolderStore.ImportFiles(openFileDialog.FileNames))
                    {
                        FileImported(file);
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (ItemAlreadyExistsException e)
                {
                    _logger.Log(e);
                    // Only duplicates get a user-facing message, built by the localization factory
                    // from the exception text; other failures are only logged.
                    _notificationService.Error(_localizationFactory.GetDuplicateFileErrorMessage(e.Message));
                    return;
                }
                catch (Exception e)
                {
                    _logger.Log(e);
                    if (openFileDialog.FileNames.Length > 1)
                        return;

                }
            });
        }
    }
}
