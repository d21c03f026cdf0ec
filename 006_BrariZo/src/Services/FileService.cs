/*
 * Builds the per-user paths the app uses and answers small file questions: sizes, display strings,
 * unique names, name validation and directory moves. Paths are rooted at
 * Constants.LOCAL_APP_DATA_PATH under the current user's id, so every path method depends on
 * IUserService. The cloud variant also depends on the initialized plugin's assembly name.
 * GetAppDataPath resolves to the local variant, and the store, archived-item and relative paths
 * all build on it.
 */
using BrariZo.Factories;
using BrariZo.Models;
using BrariZo.Providers;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace BrariZo.Services
{
    public class FileService : IFileService
    {
        private readonly ICloudStoragePluginProvider _cloudStoragePluginProvider;
        private readonly IUserService _userService;
        private readonly ILocalizationFactory _localizationFactory;

        public FileService(ICloudStoragePluginProvider cloudStoragePluginProvider, IUserService userService, ILocalizationFactory localizationFactory)
        {
            _cloudStoragePluginProvider = cloudStoragePluginProvider;
            _userService = userService;
            _localizationFactory = localizationFactory;
        }

        public string GetLocalAppDataPath()
        {
            Guid userId = _userService.GetUserId();
            // Yields LOCAL_APP_DATA_PATH/{user id}/local; the cloud path below differs only in its
            // last segment.
            return Path.Combine(Constants.LOCAL_APP_DATA_PATH, userId.ToString(), "local");
        }

        public string GetCloudAppDataPath()
        {
            Guid userId = _userService.GetUserId();
            var plugin = _cloudStoragePluginProvider.GetInitializedPlugin();
            string pluginId = plugin.GetAssemblyName();
            // The last segment is the plugin's assembly name, so each cloud provider gets its own
            // folder per user.
            return Path.Combine(Constants.LOCAL_APP_DATA_PATH, userId.ToString(), pluginId);
        }

        public string GetAppDataPath()
        {
            return GetLocalAppDataPath();
        }

        public string GetStorePath()
        {
            return Path.Combine(GetAppDataPath(), "store");
        }

        public string GetArchivedItemUrl(SecureFolderItem item)
        {
            // Archived items live in the store under GetFileName(), while the exported copy below
            // uses item.Name under the chosen export path.
            return Path.Combine(GetStorePath(), item.GetFileName());
        }

        public string GetUnArchivedItemUrl(SecureFolderItem item, string exportPath)
        {
            return Path.Combine(exportPath, item.Name);
        }

        public string GetRelativePath(string name)
        {
            return Path.Combine(GetStorePath(), name);
        }

        public long GetFileSize(SecureFolderItem item)
        {
            string relativeFilePath = GetRelativePath(item.GetFileName());
            long fileSize = 0;

            // A missing file gives 0 rather than an exception.
            if (File.Exists(relativeFilePath))
            {
                FileInfo fileInfo = new FileInfo(relativeFilePath);
                fileSize = fileInfo.Length;
            }
            return fileSize;
        }

        public long GetFileSize(string path)
        {
            long fileSize = 0;
            if (File.Exists(path))
            {
                FileInfo fileInfo = new FileInfo(path);
                fileSize = fileInfo.Length;
            }
            return fileSize;
        }

        public long GetFolderSize(string folderPath)
        {
            // Only a missing root folder throws. Errors while listing or reading files are written
            // to the console and the sum gathered so far is returned, which is 0 if the listing
            // itself failed.
            if (!Directory.Exists(folderPath))
            {
                throw new DirectoryNotFoundException("Folder not found: " + folderPath);
            }

            long folderSize = 0;

            try
            {
                // Get information about all files in the folder and its subfolders
                string[] files = Directory.GetFiles(folderPath, "*.*", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    folderSize += fileInfo.Length;
                }
            }
            catch (Exception ex)
            {
                // Handle any errors that may occur while accessing the files
                Console.WriteLine("An error occurred: " + ex.Message);
            }

            return folderSize;
        }

        public string GetSizeDisplayValue(SecureFolderItem item)
        {
            string text = "";
            // Units step by 1024: 0 gives an empty string, 500 gives "(500 B)", 1536 gives "(1.5
            // KB)" and 5242880 gives "(5.0 MB)". Digit separators and decimal marks follow the
            // current culture.
            var size = (decimal)item.Size;
            if (size == 0)
            {
                return text;
            }
            else if (size < 1024)
            {
                return $"({size:n0} B)";
            }
            else if (size < 1024 * 1024)
            {
                return $"({size / 1024:n1} KB)";
            }
            else if (size < 1024 * 1024 * 1024)
            {
                return $"({size / (1024 * 1024):n1} MB)";
            }
            else
            {
                return $"({size / (1024 * 1024 * 1024):n2} GB)";
            }
        }

        public string CreateUniqueFilePath(string filePath)
        {
            string directoryPath = Path.GetDirectoryName(filePath)!;
            string fullFileName = Path.GetFileName(filePath);
            string fileName = Path.GetFileNameWithoutExtension(fullFileName);
            string extension = Path.GetExtension(fullFileName);
            string uniqueFileName = fullFileName;
            int count = 0;

            // The counter restarts at 0 on each call and grows until a free name is found: with
            // report.txt and report (1).txt present, the result is report (2).txt in the same
            // folder.
            while (File.Exists(Path.Combine(directoryPath, uniqueFileName)))
            {
                count++;
                uniqueFileName = $"{fileName} ({count}){extension}";
            }

            return Path.Combine(directoryPath, uniqueFileName);
        }

        public string ValidateItemName(string name, bool isFolder)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "";//no response will be shown
            }
            // Rejects names containing any of \ / ? % * : | " < >. The character check runs before
            // the 200-character limit, so a long name with a bad character gets the
            // invalid-character message.
            var pattern = @"^[^\\/?%*:|""<>]+$";
            var regex = new Regex(pattern);
            if (!regex.IsMatch(name))
            {
                return _localizationFactory.GetInvalidCharacterMessage(isFolder);
            }
            if (name.Length > 200)
            {
                return _localizationFactory.GetNameLimitMessage(isFolder);
            }
            return "";//no response will be shown.
        }

        public void MoveFilesAndFolders(string sourceDirectory, string destinationDirectory)
        {
            // Source files are listed before the destination is touched. An existing destination
            // is deleted with all its contents and recreated empty, so nothing already there
            // survives.
            string[] files = Directory.GetFiles(sourceDirectory);
            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }
            else
            {
                Directory.Delete(destinationDirectory, true);
                Directory.CreateDirectory(destinationDirectory);
            }
            foreach (string sourceFilePath in files)
            {
                string fileName = Path.GetFileName(sourceFilePath);
                string destFilePath = Path.Combine(destinationDirectory, fileName);
                File.Move(sourceFilePath, destFilePath);
            }
            // Each subdirectory moves whole with its tree. A same-named folder at the destination
            // is deleted first, because Directory.Move fails when the target exists. The emptied
            // source directory itself remains.
            string[] subDirs = Directory.GetDirectories(sourceDirectory);
            foreach (string subDir in subDirs)
            {
                string folderName = new DirectoryInfo(subDir).Name;
                string destSubDir = Path.Combine(destinationDirectory, folderName);
                if (Directory.Exists(destSubDir))
                {
                    Directory.Delete(destSubDir, true);
                }
                Directory.Move(subDir, destSubDir);
            }
        }
    }
}
