/*
 * Declares backup operations against cloud storage: setting and reading the backup status,
 * uploading, updating, restoring and deleting files, listing remote files, querying storage
 * consumption and managing login hints. Files are addressed either by remote id or by name, with
 * paired methods for each. BackupStatusChanged lets listeners react when the status changes, and
 * CancelAllTasks covers work in progress.
 */
using CloudStoragePlugin;
using BrariZo.Handlers;
using BrariZo.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrariZo.Services
{
    public interface IBackupService
    {
        event Action BackupStatusChanged;

        void InitializeBackupStatus();
        void SetBackupStatus(bool status);
        void DisableBackup();
        Task DeleteFile(string remoteId);
        Task DeleteFileByName(string name);
        string RestoreManifest();
        Task<StorageConsumption> GetStorageConsumption();
        Task<List<string>> GetUsedCloudStorages();
        Task AddCloudStorageLoginHint(string loginHint);
        Task RemoveCloudStorageLoginHint(string loginHint);
        Task<IAsyncEnumerable<ICloudStoragePlugin.CloudStorageFile>> GetFileListing();
        Task DeleteBackup();
        void CancelAllTasks();
        void DeleteAllBackups();
        bool GetBackupStatus();
        /// <summary>
        /// The update and upload overloads take either a SecureFolderItem or a local path; only the
        /// path-based ones let the progress handler be omitted.
        /// </summary>
        Task UpdateFile(SecureFolderItem file, IProgressHandler updateProgressHandler);
        Task<string> UploadFile(SecureFolderItem file, IProgressHandler uploadProgressHandler);
        Task UpdateFile(string filePath, string remoteId, IProgressHandler updateProgressHandler = null);
        Task UpdateFileByName(string filePath, string name, IProgressHandler updateProgressHandler = null);
        Task<string> UploadFile(string filePath, IProgressHandler uploadProgressHandler = null);
        Task RestoreFile(string remoteId, string restorePath);
        Task<string> GetRemoteIdByName(string name);
        /// <summary>
        /// Unlike the id-based RestoreFile, the name-based restore returns a string.
        /// </summary>
        Task<string> RestoreFileByName(string name, string restorePath);
        Task<bool> CheckIfFileExists(SecureFolderItem file);

        void Authorize();
    }
}
