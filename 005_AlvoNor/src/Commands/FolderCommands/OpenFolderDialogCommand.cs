/*
 * Lets the user pick a folder in a Windows Forms folder browser. The chosen folder becomes a
 * folder ItemInfo aimed at the store's current folder and is passed to the import-folder command,
 * which does the limit check and the import.
 */
using Domain.Models;
using System.IO;
using System.Windows.Forms;
using AlvoNor.Stores;

namespace AlvoNor.Commands.FolderCommands
{
    internal class OpenFolderDialogCommand : IOpenFolderDialogCommand
    {
        private IImportFolderCommand _importFolderCommand;
        private ISecureFolderStore _secureFolderStore;

        public OpenFolderDialogCommand(
            IImportFolderCommand importFolderCommand,
            ISecureFolderStore secureFolderStore)
        {
            _importFolderCommand = importFolderCommand;
            _secureFolderStore = secureFolderStore;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter)
        {
            // The using block disposes of the dialog after the selection has been read.
            using (var folderBrowserDialog = new FolderBrowserDialog())
            {
                // Only an OK result with a non-blank path goes on, so cancelling does nothing.
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK
                    && !string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                {
                    // GetFileName returns the last segment of the chosen path, so C:\Docs\Photos
                    // gives the name Photos.
                    string name = Path.GetFileName(folderBrowserDialog.SelectedPath);
                    var info = new ItemInfo
                    {
                        Name = name,
                        Path = folderBrowserDialog.SelectedPath,
                        TargetFolderId = _secureFolderStore.CurrentFolderId,
                        IsFolder = true
                    };
                    _importFolderCommand.Execute(info);
                }
            }
        }
    }
}
