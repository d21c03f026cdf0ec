/*
 * Routes a drag-and-drop of paths to the right import after a storage-limit check. Execute runs
 * entirely on a thread-pool task: it asks the store whether the paths fit, shows a limit modal if
 * not, sends a single path to the folder or file command, and hands multiple paths to the store in
 * one call.
 */
using Domain.Models;
using AlvoNor.Commands.FolderCommands;
using AlvoNor.Stores;
using AlvoNor.ViewModels.ModalViewModels;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using System.Threading.Tasks;

namespace AlvoNor.Commands.ItemCommands
{
    internal class ImportItemsCommand : CommandBase, IImportItemsCommand
    {
        private readonly ISecureFolderStore _secureFolderStore;
        private readonly IModalStack _modalStack;

        public ImportItemsCommand(ISecureFolderStore secureFolderStore, IImportFileCommand importFile, IImportFolderCommand importFolder, IModalStack modalStack)
        {
            _secureFolderStore = secureFolderStore;
            ImportFile = importFile;
            ImportFolder = importFolder;
            _modalStack = modalStack;
        }

        private IImportFileCommand ImportFile { get; set; }
        private IImportFolderCommand ImportFolder { get; set; }

        public override void Execute(object parameter)
        {
            Task.Run(() =>
            {
                // The cast is inside the task, so a wrong parameter type faults the background
                // task rather than throwing to the caller.
                DropItemsEventArgs dropItemsEventArgs = (DropItemsEventArgs)parameter;
                if(!_secureFolderStore.CheckIfCanUploadItems(dropItemsEventArgs.ItemPaths))
                {
                    // The modal view model is resolved from the application's host container on
                    // each refusal, then pushed onto the modal stack.
                    var vm = App.AppHost.Services.GetRequiredService<StorageLimitExceededMessageModalViewModel>();
                    _modalStack.Push(vm);
                    return;
                }
                if (dropItemsEventArgs.ItemPaths.Length == 1)
                {
                    FileInfo fileInfo = new FileInfo(dropItemsEventArgs.ItemPaths[0]);
                    ItemInfo itemInfo = new ItemInfo()
                    {
                        Name = fileInfo.Name,
                        Path = fileInfo.FullName,
                        TargetFolderId = dropItemsEventArgs.TargetFolderId
                    };

                    // Reparse points, such as symbolic links or junctions, are treated as folders
                    // along with real directories.
                    if (fileInfo.Attributes.HasFlag(FileAttributes.Directory) || fileInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
                    {
                        itemInfo.IsFolder = true;
                    }
                    // If the folder command declines, control falls through to the file command
                    // with IsFolder still set to true.
                    if (itemInfo.IsFolder && ImportFolder.CanExecute(itemInfo))
                    {
                        ImportFolder.Execute(itemInfo);
                        return;
                    }
                    if (ImportFile.CanExecute(itemInfo))
                    {
                        ImportFile.Execute(itemInfo);
                    }
                    return;
                }

                _secureFolderStore.ImportItems(dropItemsEventArgs.ItemPaths, dropItemsEventArgs.TargetFolderId);
            });
        }
    }
}
