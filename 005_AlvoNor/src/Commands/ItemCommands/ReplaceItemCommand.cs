/*
 * Replaces an existing item with an incoming one described by an ItemInfo. For a file, it raises
 * FileReplaceExecuted, awaits the store's ReplaceFile, raises FileReplaced with the returned view
 * model and shows a success notification. For a folder, it shows the duplicate-folder error
 * instead. Both paths are async void, so Execute returns before a file replacement finishes.
 */
using Domain.Exceptions;
using Domain.Models;
using AlvoNor.Commands.FolderCommands;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using BrariZo.Factories;
using BrariZo.Services;
using System.Windows;

namespace AlvoNor.Commands.ItemCommands
{
    internal class ReplaceItemCommand : IReplaceItemCommand
    {
        private readonly ISecureFolderStore _secureFolderStore;
        private readonly INotificationService _notificationService;
        private readonly ILogger _logger;
        private readonly ILocalizationFactory _localizationFactory;

        /// <summary>
        /// ReplaceFile invokes both file events directly, so each needs a subscriber before a file
        /// is replaced. Without one, the call throws and the not-replaced error is shown.
        /// </summary>
        public event Action<SecureFolderItemViewModel>? FileReplaced;
        public event Action? FileReplaceExecuted;
        public event Action<List<BrariZo.Models.SecureFolderItem>>? FolderReplaced;
        public event Action? FolderReplaceExecuted;

        public ReplaceItemCommand(
            ISecureFolderStore secureFolderStore,
            INotificationService notificationService,
            ILogger logger,
            ILocalizationFactory localizationFactory)
        {
            _secureFolderStore = secureFolderStore;
            _notificationService = notificationService;
            _logger = logger;
            _localizationFactory = localizationFactory;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter)
        {
            // The parameter is expected to be an ItemInfo, and its IsFolder flag chooses between
            // the folder path and the file path.
            var itemInfo = parameter as ItemInfo;

            if (itemInfo.IsFolder)
            {
                ReplaceFolder(itemInfo);
                return;
            }

            ReplaceFile(itemInfo);
        }

        private async void ReplaceFolder(ItemInfo folderInfo)
        {
            // A folder is not replaced here. The user sees the same duplicate-folder message the
            // import command uses.
            _notificationService.Error(_localizationFactory.GetDuplicateFolderErrorMessage());
        }

        private async void ReplaceFile(ItemInfo fileInfo)
        {
            try
            {
                // FileReplaceExecuted fires before the store call, while FileReplaced and the
                // success message come only after ReplaceFile completes.
                FileReplaceExecuted.Invoke();
                SecureFolderItemViewModel item = await _secureFolderStore.ReplaceFile(fileInfo);
                FileReplaced.Invoke(item);
                _notificationService.Success(_localizationFactory.GetFileReplacedSuccessMessage(fileInfo.Name));
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Any failure other than a cancellation shows a localized not-replaced message
                // naming the file, and the exception is not logged.
                _notificationService.Error(_localizationFactory.GetFileNotReplacedErrorMessage(fileInfo.Name));
            }
        }
    }
}
