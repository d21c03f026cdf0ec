/*
 * Declares the secure folder operations: cloud sync and backup switching, manifest reading and
 * writing, file archiving and unarchiving, and a saved upload queue of folders and files. Methods
 * that encrypt or decrypt take the key as a byte array, so the caller must already hold it.
 * GenerateUploadQueue returns the same folder and file queue types that ArchiveFolders,
 * ArchiveFiles and ClearQueue accept. Progress goes through IProgressHandler, and changes are
 * announced through the FileChanged and FileAdded events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Domain.Models;
using L8P8Data.Models;
using L8P8Data.Repositories;
using BrariZo.Handlers;
using BrariZo.Models;
using BrariZo.Models.ResponseModels;
using BrariZo.Models.RequestModels;

namespace BrariZo.Services
{
    public interface ISecureFolderService
    {
        event Action<long, long> FileChanged;
        event Action<long> FileAdded;

        Task SyncWithCloud();
        Task EnableBackup();
        Task<SecureFolderManifest> EnableAndRestoreBackup();
        Task DisableBackup();
        void BackupManifest();
        bool HasAnyQueuedItem();
        /// <summary>
        /// Both overloads deliver the key response through a callback instead of a return value;
        /// this one takes a request model, the other an error callback.
        /// </summary>
        Task GetKey(Action<GetSecureFolderKeyResponse> closure, RequestModel request, bool withAccessRequest);
        Task GetKey(Action<GetSecureFolderKeyResponse> closure, Action<Exception> onError, bool withAccessRequest);
        string GetManifestURL();
        Task WriteManifestAsync(SecureFolderManifest manifest, byte[] key);
        Task<SecureFolderManifest> ReadManifest(byte[] key, SecureFolderManifest defaultManifest);
        Task<List<SecureFolderItem>> CheckManifest();
        Task CheckManifestFile();
        Task<List<SecureFolderItem>> ClearGhostFiles();
        /// <summary>
        /// The two overloads archive either a described item or an already queued file, each with a
        /// progress handler and key.
        /// </summary>
        Task<SecureFolderItem> ArchiveFile(ItemInfo file, IProgressHandler progress, byte[] key);
        Task<SecureFolderItem> ArchiveFile(QueuedFile queuedFile, IProgressHandler progress, byte[] key);
        /// <summary>
        /// uniqueFilePath is optional and false unless given.
        /// </summary>
        Task<string> UnArchiveFile(SecureFolderItem item, byte[] key, string exportPath, bool uniqueFilePath = false);
        void DeleteFile(SecureFolderItem item);
        /// <summary>
        /// Unlike ArchiveFiles, this takes no key or progress handler and returns a list
        /// synchronously.
        /// </summary>
        List<SecureFolderItem> ArchiveFolders(Queue<QueuedFolder> queuedFolders);
        /// <summary>
        /// Archived items come back one at a time as an async stream, and throwErrorOnCancel
        /// defaults to false.
        /// </summary>
        IAsyncEnumerable<SecureFolderItem> ArchiveFiles(Queue<QueuedFile> queuedFiles, IProgressHandler progress, byte[] key, bool throwErrorOnCancel = false);
        /// <summary>
        /// parentId is optional, and the tuple carries a long as its third item after the folder
        /// and file queues.
        /// </summary>
        Task<Tuple<Queue<QueuedFolder>, Queue<QueuedFile>, long>> GenerateUploadQueue(ItemInfo directoryInfo, byte[] key, Guid transactionId, Guid? parentId = null);
        Task<QueuedFolder> EnqueueFolder(string name, Guid? parentId, Guid transactionId);
        Task<QueuedFile> EnqueueFile(string name, string fullName, Guid? parentId, Guid transactionId);
        Task ClearSecureFolderStore();
        Task OpenFile(SecureFolderItem item, byte[] key);
        Task RestoreFile(SecureFolderItem item, byte[] key);
        Task SetupDevice();
        Task SetupDevice(string loginHint);
        void SaveQueue();
        void ClearQueuedItems();
        List<QueuedItem> GetQueuedItems();
        Task<bool> CheckLocalFiles();
        long GetUsedStorageSize();
        /// <summary>
        /// Storage consumption is offered both as a blocking call and as a Task.
        /// </summary>
        StorageConsumption GetStorageConsumption();
        Task<StorageConsumption> GetStorageConsumptionAsync();
        void ClearPartiallyUploadedFiles();
        void ClearQueue(Queue<QueuedFolder> folders, Queue<QueuedFile> files);
        /// <summary>
        /// This overload takes the queued file and folder repositories explicitly.
        /// </summary>
        void ClearQueue(IQueuedFileRepository queuedFileRepository, IQueuedFolderRepository queuedFolderRepository, Queue<QueuedFolder> folders, Queue<QueuedFile> files);
        void CancelTasks();
    }
}
