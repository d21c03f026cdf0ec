/*
 * Imports a folder described by an ItemInfo into the secure folder store on a background task. It
 * first checks the storage limit and shows a modal if the folder would exceed it. Failures are
 * handled by type: a cancellation is ignored, a duplicate-folder or access error is logged and
 * shown as an error notification, and any other exception is only logged. CanExecute always
 * returns true.
 */
using Domain.Exceptions;
using Domain.Models;
using AlvoNor.Services;
using AlvoNor.Stores;
using BrariZo.Factories;
using BrariZo.Services;
using Microsoft.Win32;

namespace AlvoNor.Commands.FolderCommands
{
    internal class ImportFolderCommand : IImportFolderCommand
    {
        private readonly ISecureFolderStore _secureFolderStore;
        private readonly INotificationService _notificationService;
        private readonly IModalService _modalService;
        private readonly ILogger _logger;
        private readonly ILocalizationFactory _localizationFactory;

        public ImportFolderCommand(
            ISecureFolderStore secureFolderStore,
            INotificationService notificationService,
            ILogger logger,
            IModalService modalService,
            ILocalizationFactory localizationFactory)
        {
            _secureFolderStore = secureFolderStore;
            _notificationService = notificationService;
            _logger = logger;
            _modalService = modalService;
            _localizationFactory = localizationFactory;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter)
        {
            // Execute returns before the import finishes because the work runs on a thread-pool
            // task.
            Task.Run(async () =>
            {
                // The parameter must be an ItemInfo, such as the folder item built by
                // OpenFolderDialogCommand.
                ItemInfo info = (ItemInfo)parameter;

                try
                {
                    // The limit check runs before any import, and a refusal ends the task with
                    // only the modal shown.
                    if (!_secureFolderStore.CheckIfCanUploadItem(info))
                    {
                        _modalService.ShowStorageLimitExceededMessageModal();
                        return;
                    }

                    // Only the awaited completion matters here, so the count of the returned
                    // collection is read and discarded.
                    _ = (await _secureFolderStore.ImportFolder(info)).Count;
                }
                catch (OperationCanceledException)
                {
                }
                catch (ItemAlreadyExistsException ex)
                {
                    _logger.Log(ex);
                    // A duplicate shows the localized duplicate-folder message instead of the
                    // exception text.
                    _notificationService.Error(_localizationFactory.GetDuplicateFolderErrorMessage());
                }
                catch (UnauthorizedAccessException ex)
                {
                    _logger.Log(ex);
                    // An access error shows the exception's own message to the user.
                    _notificationService.Error(ex.Message);
                }
                catch (Exception ex)
                {
                    _logger.Log(ex);
                }
            });
        }
    }
}
