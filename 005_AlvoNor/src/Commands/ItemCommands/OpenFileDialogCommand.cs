/*
 * Opens a multi-select WPF file dialog and imports the chosen files into the store's current
 * folder. The storage limit is checked for the whole selection first. Two or more files go to the
 * store in one batch call, while a single file is wrapped in an ItemInfo and passed to the
 * import-file command.
 */
using Domain.Models;
using AlvoNor.Services;
using Microsoft.Win32;
using System.IO;
using AlvoNor.Stores;
using AlvoNor.Commands.FolderCommands;

namespace AlvoNor.Commands.ItemCommands
{
    internal class OpenFileDialogCommand : IOpenFileDialogCommand
    {
        private ISecureFolderStore _secureFolderStore;
        private IModalService _modalService;
        private IImportFileCommand _importFileCommand;

        public OpenFileDialogCommand(
            ISecureFolderStore secureFolderStore,
            IModalService modalService,
            IImportFileCommand importFileCommand)
        {
            _secureFolderStore = secureFolderStore;
            _modalService = modalService;
            _importFileCommand = importFileCommand;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Multiselect = true;

            // ShowDialog returns a nullable bool here, so only an explicit true, meaning OK, goes
            // on.
            if (fileDialog.ShowDialog() == true)
            {
                // If the whole selection would exceed the limit, nothing is imported, not even
                // part of it.
                if (!_secureFolderStore.CheckIfCanUploadItems(fileDialog.FileNames))
                {
                    _modalService.OpenStorageLimitExceededMessageModal();
                    return;
                }

                // A batch skips the import-file command, so the single-file path below runs only
                // when exactly one file was chosen.
                if (fileDialog.FileNames.Length > 1)
                {
                    _secureFolderStore.ImportItems(fileDialog.FileNames, _secureFolderStore.CurrentFolderId);
                    return;
                }

                // FileInfo gives the bare name and the full path of the one selected file.
                FileInfo info = new FileInfo(fileDialog.FileNames[0]);
                ItemInfo itemInfo = new ItemInfo
                {
                    Name = info.Name,
                    Path = info.FullName,
                    TargetFolderId = _secureFolderStore.CurrentFolderId
                };
                _importFileCommand.Execute(itemInfo);
            }
        }
    }
}
