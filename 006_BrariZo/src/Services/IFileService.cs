/*
 * File system helpers for app data and store locations, paths for archived and exported items, and
 * size queries for items, files and folders. It also provides name and path utilities: unique
 * paths, relative paths, name validation and moving the contents of a directory.
 */
using BrariZo.Models;

namespace BrariZo.Services
{
    public interface IFileService
    {
        string GetAppDataPath();
        string GetLocalAppDataPath();
        string GetCloudAppDataPath();
        string GetArchivedItemUrl(SecureFolderItem item);
        string GetStorePath();
        string GetUnArchivedItemUrl(SecureFolderItem item, string exportPath);
        string GetSizeDisplayValue(SecureFolderItem item);
        long GetFileSize(SecureFolderItem item);
        long GetFileSize(string path);
        long GetFolderSize(string path);
        string GetRelativePath(string name);
        string CreateUniqueFilePath(string filePath);
        string ValidateItemName(string name, bool isFolder);
        void MoveFilesAndFolders(string sourceDirectory, string destinationDirectory);
    }
}
