/*
 * Declares a factory that builds GetMySafeMessageRequest objects, one parameterless method per
 * action such as unlocking, syncing, deleting, replacing, exporting, opening or pairing. Callers
 * ask for a ready request instead of assembling one themselves. The delete and export families
 * each have fixed file, folder and mixed variants, plus one general method that takes flags.
 */
using BrariZo.Models.RequestModels;

namespace BrariZo.Factories
{
    public interface IMessageRequestFactory
    {
        GetMySafeMessageRequest CreateUnlockRequest();
        GetMySafeMessageRequest CreateEnableSafeSyncRequest();
        GetMySafeMessageRequest CreateDisableSafeSyncRequest();
        GetMySafeMessageRequest CreateDeleteFileRequest();
        GetMySafeMessageRequest CreateDeleteFolderRequest();
        GetMySafeMessageRequest CreateDeleteFilesFoldersRequest();
        /// <summary>
        /// Parameterized counterpart of the fixed delete methods above, where the caller describes
        /// the selection with the plural, hasFolder and hasFile flags.
        /// </summary>
        GetMySafeMessageRequest CreateDeleteItemsRequest(bool plural, bool hasFolder, bool hasFile);
        GetMySafeMessageRequest CreateReplaceFileRequest();
        GetMySafeMessageRequest CreateReplaceFolderRequest();
        GetMySafeMessageRequest CreateSyncDeviceRequest();
        GetMySafeMessageRequest CreateSaveChangesToFileRequest();
        GetMySafeMessageRequest CreateExportFileRequest();
        GetMySafeMessageRequest CreateExportFolderRequest();
        GetMySafeMessageRequest CreateExportFilesFoldersRequest();
        /// <summary>
        /// Export counterpart of CreateDeleteItemsRequest, taking the same three flags.
        /// </summary>
        GetMySafeMessageRequest CreateExportItemsRequest(bool plural, bool hasFolder, bool hasFile);
        GetMySafeMessageRequest CreateOpenFileRequest();
        GetMySafeMessageRequest CreateFinishPairingRequest();
        GetMySafeMessageRequest CreateReplaceDeviceRequest();
        GetMySafeMessageRequest CreateAccessRequest();
    }
}
