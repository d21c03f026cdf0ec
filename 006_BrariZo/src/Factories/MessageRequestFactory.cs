/*
 * Builds GetMySafeMessageRequest objects for confirmation dialogs from four localized strings
 * fetched through ILocalizationFactory. The strings are passed positionally as title, description,
 * confirm label and cancel label, followed by a bool. The cancel label is the Common.Cancel text
 * in every builder, and the bool is false everywhere except CreateReplaceDeviceRequest. The two
 * *ItemsRequest methods choose among three builders from selection flags.
 */
using BrariZo.Models.RequestModels;

namespace BrariZo.Factories
{
    public class MessageRequestFactory : IMessageRequestFactory
    {
        /// <summary>
        /// This is the only source of text. Nothing is cached, so each Create call makes four fresh
        /// lookups.
        /// </summary>
        private readonly ILocalizationFactory _localizationFactory;

        public MessageRequestFactory(ILocalizationFactory localizationFactory)
        {
            _localizationFactory = localizationFactory;
        }

        /// <summary>
        /// The button is the bare Common.Disable word, while the title is the longer
        /// Common.DisableSafeSync text. The enable builder below mirrors this with the Enable keys.
        /// </summary>
        public GetMySafeMessageRequest CreateDisableSafeSyncRequest()
        {
            var title = _localizationFactory.GetDisableSafeSync();
            var description = _localizationFactory.GetDisableSafeSyncRequestMessage();
            var confirm = _localizationFactory.GetDisable();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        public GetMySafeMessageRequest CreateEnableSafeSyncRequest()
        {
            var title = _localizationFactory.GetEnableSafeSync();
            var description = _localizationFactory.GetEnableSafeSyncRequestMessage();
            var confirm = _localizationFactory.GetEnable();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        public GetMySafeMessageRequest CreateDeleteFileRequest()
        {
            var title = _localizationFactory.GetDeleteFile();
            var description = _localizationFactory.GetDeleteFileRequestMessage();
            var confirm = _localizationFactory.GetDelete();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        /// <summary>
        /// The combined variant for a mixed selection, reached directly or through
        /// CreateDeleteItemsRequest.
        /// </summary>
        public GetMySafeMessageRequest CreateDeleteFilesFoldersRequest()
        {
            var title = _localizationFactory.GetDeleteItems();
            var description = _localizationFactory.GetDeleteItemsRequestMessage();
            var confirm = _localizationFactory.GetDelete();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        public GetMySafeMessageRequest CreateDeleteFolderRequest()
        {
            var title = _localizationFactory.GetDeleteFolder();
            var description = _localizationFactory.GetDeleteFolderRequestMessage();
            var confirm = _localizationFactory.GetDelete();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        /// <summary>
        /// Only plural with both folders and files gives the combined request; otherwise any folder
        /// wins, and the rest fall to the file request. Traces: (true, true, false) gives folder,
        /// (false, true, true) gives folder, (true, false, true) gives file, and (false, false,
        /// false) gives file. plural matters only when both kinds are present.
        /// </summary>
        public GetMySafeMessageRequest CreateDeleteItemsRequest(bool plural, bool hasFolder, bool hasFile)
        {
            if (plural && hasFolder && hasFile)
            {
                return CreateDeleteFilesFoldersRequest();
            }

            if (hasFolder)
            {
                return CreateDeleteFolderRequest();
            }

            return CreateDeleteFileRequest();
        }

        /// <summary>
        /// Pairing uses the Common.ConnectMySafe title and the Common.Approve button.
        /// </summary>
        public GetMySafeMessageRequest CreateFinishPairingRequest()
        {
            var title = _localizationFactory.GetConnectMySafe();
            var description = _localizationFactory.GetFinishPairingRequestMessage();
            var confirm = _localizationFactory.GetApprove();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        /// <summary>
        /// The export builders take their title and confirm label from the Download getters but
        /// their description from the Request.Message.Export* keys.
        /// </summary>
        public GetMySafeMessageRequest CreateExportFileRequest()
        {
            var title = _localizationFactory.GetDownloadFile();
            var description = _localizationFactory.GetExportFileRequestMessage();
            var confirm = _localizationFactory.GetDownload();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        public GetMySafeMessageRequest CreateExportFilesFoldersRequest()
        {
            var title = _localizationFactory.GetDownloadItems();
            var description = _localizationFactory.GetExportItemsRequestMessage();
            var confirm = _localizationFactory.GetDownload();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        public GetMySafeMessageRequest CreateExportFolderRequest()
        {
            var title = _localizationFactory.GetDownloadFolder();
            var description = _localizationFactory.GetExportFolderRequestMessage();
            var confirm = _localizationFactory.GetDownload();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        /// <summary>
        /// Same branching as CreateDeleteItemsRequest: (true, true, true) gives files-and-folders,
        /// any other case with hasFolder gives folder, and the rest give file. hasFile therefore
        /// counts only together with plural and hasFolder.
        /// </summary>
        public GetMySafeMessageRequest CreateExportItemsRequest(bool plural, bool hasFolder, bool hasFile)
        {
            if (plural && hasFolder && hasFile)
            {
                return CreateExportFilesFoldersRequest();
            }

            if (hasFolder)
            {
                return CreateExportFolderRequest();
            }

            return CreateExportFileRequest();
        }

        public GetMySafeMessageRequest CreateOpenFileRequest()
        {
            var title = _localizationFactory.GetOpenFile();
            var description = _localizationFactory.GetOpenFileRequestMessage();
            var confirm = _localizationFactory.GetOpen();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        /// <summary>
        /// The file and folder replace builders share the Common.Replace button; only the title and
        /// description keys change.
        /// </summary>
        public GetMySafeMessageRequest CreateReplaceFileRequest()
        {
            var title = _localizationFactory.GetReplaceFile();
            var description = _localizationFactory.GetReplaceFileRequestMessage();
            var confirm = _localizationFactory.GetReplace();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        public GetMySafeMessageRequest CreateReplaceFolderRequest()
        {
            var title = _localizationFactory.GetReplaceFolder();
            var description = _localizationFactory.GetReplaceFolderRequestMessage();
            var confirm = _localizationFactory.GetReplace();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        public GetMySafeMessageRequest CreateSaveChangesToFileRequest()
        {
            var title = _localizationFactory.GetSaveChanges();
            var description = _localizationFactory.GetSaveChangesToFileRequestMessage();
            var confirm = _localizationFactory.GetSave();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        public GetMySafeMessageRequest CreateSyncDeviceRequest()
        {
            var title = _localizationFactory.GetSyncDevice();
            var description = _localizationFactory.GetSyncDeviceRequestMessage();
            var confirm = _localizationFactory.GetSync();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        /// <summary>
        /// The confirm label is Common.Unlock, which CreateAccessRequest below reuses.
        /// </summary>
        public GetMySafeMessageRequest CreateUnlockRequest()
        {
            var title = _localizationFactory.GetUnlockMySafe();
            var description = _localizationFactory.GetUnlockRequestMessage();
            var confirm = _localizationFactory.GetUnlock();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }

        public GetMySafeMessageRequest CreateReplaceDeviceRequest()
        {
            var title = _localizationFactory.GetReplaceSafe();
            var description = _localizationFactory.GetReplaceDeviceRequestMessage();
            var confirm = _localizationFactory.GetReplace();
            var cancel = _localizationFactory.GetCancel();

            // The only builder that passes true as the fifth argument. Its title comes from
            // GetReplaceSafe, while the description uses the ReplaceDevice key.
            return new GetMySafeMessageRequest(title, description, confirm, cancel, true);
        }

        /// <summary>
        /// The title and description come from the AccessRequest keys, but the confirm button
        /// reuses the Unlock label.
        /// </summary>
        public GetMySafeMessageRequest CreateAccessRequest()
        {
            var title = _localizationFactory.GetAccessRequest();
            var description = _localizationFactory.GetAccessRequestMessage();
            var confirm = _localizationFactory.GetUnlock();
            var cancel = _localizationFactory.GetCancel();

            return new GetMySafeMessageRequest(title, description, confirm, cancel, false);
        }
    }
}
