/*
 * Maps each UI text to a fixed translation key and fetches it from the injected
 * ILocalizationService, one lookup per call with nothing cached here. Keys are grouped by prefix:
 * Modal.*, Autoupdate.*, Message.*, Common.*, Notification.* and Request.Message.*. Methods that
 * take arguments pass the looked-up text to string.Format as the format string, so argument order
 * maps to {0}, {1}, {2}. The bool overloads pick a folder or file variant by delegating to the
 * plain getters.
 */
using BrariZo.Services;

namespace BrariZo.Factories
{
    public class LocalizationFactory : ILocalizationFactory
    {
        /// <summary>
        /// This is the only dependency, and every getter reads through it, so each returned string
        /// is whatever the service gives for that key at the moment of the call.
        /// </summary>
        private readonly ILocalizationService _localizationService;

        public LocalizationFactory(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
        }

        /// <summary>
        /// Reads its own Modal.Title.MoveItems key rather than combining the single-item titles
        /// below.
        /// </summary>
        public string GetMoveItems()
        {
            return _localizationService.GetTranslation("Modal.Title.MoveItems");
        }

        /// <summary>
        /// true gives the Modal.Title.MoveFolder text and false the Modal.Title.MoveFile text.
        /// There is no mixed variant at this level.
        /// </summary>
        public string GetMoveItem(bool isFolder)
        {
            if (isFolder)
            {
                return GetMoveFolder();
            }

            return GetMoveFile();
        }

        private string GetMoveFolder()
        {
            return _localizationService.GetTranslation("Modal.Title.MoveFolder");
        }

        private string GetMoveFile()
        {
            return _localizationService.GetTranslation("Modal.Title.MoveFile");
        }

        /// <summary>
        /// The translated text is the format string: {0} receives title, {1} version and {2}
        /// currentVersion. For a text like "{0} {1} is out, you have {2}" and ("App", "2.1",
        /// "2.0"), the result is "App 2.1 is out, you have 2.0". A placeholder numbered 3 or higher
        /// makes string.Format throw FormatException, and a null translation throws
        /// ArgumentNullException.
        /// </summary>
        public string GetUpdateAvailableDescription(string title, string version, string currentVersion)
        {
            string format = _localizationService.GetTranslation("Autoupdate.UpdateAvailable.Description");

            return string.Format(format, title, version, currentVersion);
        }

        /// <summary>
        /// The Message.Error.* getters return plain text with nothing formatted in. The
        /// Notification.Error.* getters further down insert a name instead.
        /// </summary>
        public string GetFileAlreadyExists()
        {
            return _localizationService.GetTranslation("Message.Error.FileAlreadyExists");
        }

        public string GetFileNameLimitMessage()
        {
            return _localizationService.GetTranslation("Message.Error.FileNameLimit");
        }

        public string GetFileInvalidCharacterMessage()
        {
            return _localizationService.GetTranslation("Message.Error.FileInvalidCharacter");
        }

        /// <summary>
        /// Its word order differs from GetFileInvalidCharacterMessage, but both are reached through
        /// GetInvalidCharacterMessage(bool).
        /// </summary>
        public string GetInvalidFolderCharacterMessage()
        {
            return _localizationService.GetTranslation("Message.Error.FolderInvalidCharacter");
        }

        public string GetFolderNameLimitMessage()
        {
            return _localizationService.GetTranslation("Message.Error.FolderNameLimit");
        }

        /// <summary>
        /// Reads Message.Error.FolderAlreadyExists. GetDuplicateFolderErrorMessage further down
        /// reads a different key, Notification.Error.DuplicateFolder, so the two can show different
        /// text.
        /// </summary>
        public string GetDuplicateFolderMessage()
        {
            return _localizationService.GetTranslation("Message.Error.FolderAlreadyExists");
        }

        /// <summary>
        /// The nine Modal.Message getters from here cover three actions (closing the app, logging
        /// out, locking), each crossed with backing up, uploading and editing, with one key per
        /// pair.
        /// </summary>
        public string GetClosingAppWhileBackingUpMessage()
        {
            return _localizationService.GetTranslation("Modal.Message.ClosingAppWhileBackingUp");
        }

        public string GetClosingAppWhileUploadingMessage()
        {
            return _localizationService.GetTranslation("Modal.Message.ClosingAppWhileUploading");
        }

        public string GetClosingAppWhileEditingMessage()
        {
            return _localizationService.GetTranslation("Modal.Message.ClosingAppWhileEditing");
        }

        public string GetLogoutWhileBackingUpMessage()
        {
            return _localizationService.GetTranslation("Modal.Message.LogoutWhileBackingUp");
        }

        public string GetLogoutWhileUploadingMessage()
        {
            return _localizationService.GetTranslation("Modal.Message.LogoutWhileUploading");
        }

        public string GetLogoutWhileEditingMessage()
        {
            return _localizationService.GetTranslation("Modal.Message.LogoutWhileEditing");
        }

        public string GetLockWhileBackingUpMessage()
        {
            return _localizationService.GetTranslation("Modal.Message.LockWhileBackingUp");
        }

        public string GetLockWhileUploadingMessage()
        {
            return _localizationService.GetTranslation("Modal.Message.LockWhileUploading");
        }

        public string GetLockWhileEditingMessage()
        {
            return _localizationService.GetTranslation("Modal.Message.LockWhileEditing");
        }

        /// <summary>
        /// true gives the Message.Error.FolderAlreadyExists text and false the
        /// Message.Error.FileAlreadyExists text.
        /// </summary>
        public string GetItemAlreadyExists(bool isFolder)
        {
            if (isFolder)
            {
                return GetDuplicateFolderMessage();
            }

            return GetFileAlreadyExists();
        }

        /// <summary>
        /// Same dispatch shape: true gives Message.Error.FolderNameLimit and false gives
        /// Message.Error.FileNameLimit.
        /// </summary>
        public string GetNameLimitMessage(bool isFolder)
        {
            if (isFolder)
            {
                return GetFolderNameLimitMessage();
            }

            return GetFileNameLimitMessage();
        }

        /// <summary>
        /// true routes to the FolderInvalidCharacter key and false to FileInvalidCharacter.
        /// </summary>
        public string GetInvalidCharacterMessage(bool isFolder)
        {
            if (isFolder)
            {
                return GetInvalidFolderCharacterMessage();
            }

            return GetFileInvalidCharacterMessage();
        }

        /// <summary>
        /// This one-argument overload reads Message.UploadingItemsCloud, a different key from the
        /// (int, string) overload's Message.UploadingItemsIntoCloud. It fills only {0}, with the
        /// cloud name.
        /// </summary>
        public string GetUploadingItemsIntoCloud(string cloudName)
        {
            var title = _localizationService.GetTranslation("Message.UploadingItemsCloud");

            return string.Format(title, cloudName);
        }

        /// <summary>
        /// {0} is the count and {1} the cloud name. No format provider is passed, so the number is
        /// formatted with the current culture.
        /// </summary>
        public string GetUploadingItemsIntoCloud(int number, string cloudName)
        {
            var title = _localizationService.GetTranslation("Message.UploadingItemsIntoCloud");

            return string.Format(title, number, cloudName);
        }

        /// <summary>
        /// Singular counterpart of the overload above, with the same argument order. The caller
        /// decides whether to use the singular or plural method for a given count.
        /// </summary>
        public string GetUploadingItemIntoCloud(int number, string cloudName)
        {
            var title = _localizationService.GetTranslation("Message.UploadingItemIntoCloud");

            return string.Format(title, number, cloudName);
        }

        /// <summary>
        /// The key is Message.UploadItemsIntoCloudCompleted, with "Items" where the method name has
        /// "Uploads". {0} is the count and {1} the cloud name.
        /// </summary>
        public string GetUploadsIntoCloudCompleted(int number, string cloudName)
        {
            var title = _localizationService.GetTranslation("Message.UploadItemsIntoCloudCompleted");

            return string.Format(title, number, cloudName);
        }

        public string GetUploadIntoCloudCompleted(int number, string cloudName)
        {
            var title = _localizationService.GetTranslation("Message.UploadItemIntoCloudCompleted");

            return string.Format(title, number, cloudName);
        }

        /// <summary>
        /// This parameterless overload reads Message.UploadingItemsTitle, while the int overload
        /// below reads Message.UploadingItems and fills {0} with the count.
        /// </summary>
        public string GetUploadingItems()
        {
            return _localizationService.GetTranslation("Message.UploadingItemsTitle");
        }

        public string GetUploadingItems(int number)
        {
            var title = _localizationService.GetTranslation("Message.UploadingItems");

            return string.Format(title, number);
        }

        public string GetUploadingItem(int number)
        {
            var title = _localizationService.GetTranslation("Message.UploadingItem");

            return string.Format(title, number);
        }

        /// <summary>
        /// Same pattern as the cloud variants, minus the cloud name: the count is the only
        /// argument. A text like "Uploaded {0} items" with 4 gives "Uploaded 4 items".
        /// </summary>
        public string GetUploadsCompleted(int number)
        {
            var title = _localizationService.GetTranslation("Message.UploadItemsCompleted");

            return string.Format(title, number);
        }

        public string GetUploadCompleted(int number)
        {
            var title = _localizationService.GetTranslation("Message.UploadItemCompleted");

            return string.Format(title, number);
        }

        public string GetNone()
        {
            return _localizationService.GetTranslation("Common.None");
        }

        /// <summary>
        /// minutes fills {0}. No unit or plural form is added here, so a text like "{0} min" with
        /// 15 gives "15 min".
        /// </summary>
        public string GetMinutes(int minutes)
        {
            var title = _localizationService.GetTranslation("Common.Minutes");

            return string.Format(title, minutes);
        }

        /// <summary>
        /// The Common.* getters from here return short words and labels with no formatting.
        /// MessageRequestFactory draws its dialog titles and button labels from getters of this
        /// kind through ILocalizationFactory.
        /// </summary>
        public string GetAllFiles()
        {
            return _localizationService.GetTranslation("Common.AllFiles");
        }

        public string GetFiles()
        {
            return _localizationService.GetTranslation("Common.Files");
        }

        public string GetFolders()
        {
            return _localizationService.GetTranslation("Common.Folders");
        }

        public string GetFile()
        {
            return _localizationService.GetTranslation("Common.File");
        }

        public string GetFolder()
        {
            return _localizationService.GetTranslation("Common.Folder");
        }

        public string GetFilesAndFolders()
        {
            return _localizationService.GetTranslation("Common.FilesAndFolders");
        }

        public string GetItem()
        {
            return _localizationService.GetTranslation("Common.Item");
        }

        public string GetItems()
        {
            return _localizationService.GetTranslation("Common.Items");
        }

        /// <summary>
        /// true yields the Common.Folder word and false the Common.File word, the kind of localized
        /// item-type word the FailedToMove error getters insert.
        /// </summary>
        public string GetItemTypeName(bool isFolder)
        {
            if (isFolder)
            {
                return GetFolder();
            }

            return GetFile();
        }

        public string GetCancel()
        {
            return _localizationService.GetTranslation("Common.Cancel");
        }

        public string GetEnable()
        {
            return _localizationService.GetTranslation("Common.Enable");
        }

        public string GetDisable()
        {
            return _localizationService.GetTranslation("Common.Disable");
        }

        public string GetConfirm()
        {
            return _localizationService.GetTranslation("Common.Confirm");
        }

        public string GetDelete()
        {
            return _localizationService.GetTranslation("Common.Delete");
        }

        public string GetApprove()
        {
            return _localizationService.GetTranslation("Common.Approve");
        }

        public string GetDeleteFolder()
        {
            return _localizationService.GetTranslation("Common.DeleteFolder");
        }

        public string GetDeleteFile()
        {
            return _localizationService.GetTranslation("Common.DeleteFile");
        }

        public string GetDeleteItems()
        {
            return _localizationService.GetTranslation("Common.DeleteItems");
        }

        public string GetDownload()
        {
            return _localizationService.GetTranslation("Common.Download");
        }

        public string GetDownloadFolder()
        {
            return _localizationService.GetTranslation("Common.DownloadFolder");
        }

        public string GetDownloadFile()
        {
            return _localizationService.GetTranslation("Common.DownloadFile");
        }

        public string GetDownloadItems()
        {
            return _localizationService.GetTranslation("Common.DownloadItems");
        }

        public string GetReplaceFolder()
        {
            return _localizationService.GetTranslation("Common.ReplaceFolder");
        }

        public string GetReplaceFile()
        {
            return _localizationService.GetTranslation("Common.ReplaceFile");
        }

        public string GetReplace()
        {
            return _localizationService.GetTranslation("Common.Replace");
        }

        public string GetOpenFile()
        {
            return _localizationService.GetTranslation("Common.OpenFile");
        }

        public string GetAccessRequest()
        {
            return _localizationService.GetTranslation("Common.AccessRequest");
        }

        public string GetReplaceSafe()
        {
            return _localizationService.GetTranslation("Common.ReplaceSafe");
        }

        public string GetUnlockMySafe()
        {
            return _localizationService.GetTranslation("Common.UnlockMySafe");
        }

        public string GetSyncDevice()
        {
            return _localizationService.GetTranslation("Common.SyncDevice");
        }

        public string GetSaveChanges()
        {
            return _localizationService.GetTranslation("Common.SaveChanges");
        }

        public string GetConnectMySafe()
        {
            return _localizationService.GetTranslation("Common.ConnectMySafe");
        }

        public string GetEnableSafeSync()
        {
            return _localizationService.GetTranslation("Common.EnableSafeSync");
        }

        public string GetDisableSafeSync()
        {
            return _localizationService.GetTranslation("Common.DisableSafeSync");
        }

        public string GetOpen()
        {
            return _localizationService.GetTranslation("Common.Open");
        }

        public string GetSave()
        {
            return _localizationService.GetTranslation("Common.Save");
        }

        public string GetSync()
        {
            return _localizationService.GetTranslation("Common.Sync");
        }

        public string GetUnlock()
        {
            return _localizationService.GetTranslation("Common.Unlock");
        }

        /// <summary>
        /// The Notification.* getters fill at most two placeholders. This one puts folderName into
        /// {0}.
        /// </summary>
        public string GetFolderCreatedSuccessMessage(string folderName)
        {
            var message = _localizationService.GetTranslation("Notification.Success.FolderCreated");

            return string.Format(message, folderName);
        }

        public string GetDuplicateFileErrorMessage(string fileName)
        {
            var message = _localizationService.GetTranslation("Notification.Error.DuplicateFile");
            
            return string.Format(message, fileName);
        }

        public string GetFolderNotCreatedErrorMessage(string folderName)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FolderNotCreated");

            return string.Format(message, folderName);
        }

        public string GetItemDeletedSuccessMessage(string itemName)
        {
            var message = _localizationService.GetTranslation("Notification.Success.ItemDeleted");

            return string.Format(message, itemName);
        }

        public string GetItemNotDeletedErrorMessage(string itemName)
        {
            var message = _localizationService.GetTranslation("Notification.Error.ItemNotDeleted");

            return string.Format(message, itemName);
        }

        /// <summary>
        /// count fills {0}. The matching failure text, GetItemsNotDeletedErrorMessage, takes no
        /// count.
        /// </summary>
        public string GetItemsDeletedSuccessMessage(int count)
        {
            var message = _localizationService.GetTranslation("Notification.Success.ItemsDeleted");

            return string.Format(message, count);
        }

        public string GetItemsNotDeletedErrorMessage()
        {
            return _localizationService.GetTranslation("Notification.Error.ItemsNotDeleted");
        }

        /// <summary>
        /// Takes no name, unlike GetDuplicateFileErrorMessage above, which inserts fileName.
        /// </summary>
        public string GetDuplicateFolderErrorMessage()
        {
            return _localizationService.GetTranslation("Notification.Error.DuplicateFolder");
        }

        public string GetFileNotReplacedErrorMessage(string fileName)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FileNotReplaced");

            return string.Format(message, fileName);
        }

        public string GetFileReplacedSuccessMessage(string fileName)
        {
            var message = _localizationService.GetTranslation("Notification.Success.FileReplaced");

            return string.Format(message, fileName);
        }

        public string GetFolderNotReplacedErrorMessage(string folderName)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FolderNotReplaced");

            return string.Format(message, folderName);
        }

        public string GetFolderReplacedSuccessMessage(string folderName)
        {
            var message = _localizationService.GetTranslation("Notification.Success.FolderReplaced");

            return string.Format(message, folderName);
        }

        /// <summary>
        /// {0} is the old name and {1} the new one, so ("a.txt", "b.txt") fills them in that order.
        /// The failure variants receive only the old name.
        /// </summary>
        public string GetFileRenamedSuccessMessage(string oldName, string newName)
        {
            var message = _localizationService.GetTranslation("Notification.Success.FileRenamed");

            return string.Format(message, oldName, newName);
        }

        public string GetFileNotRenamedErrorMessage(string oldName)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FileNotRenamed");

            return string.Format(message, oldName);
        }

        public string GetFolderRenamedSuccessMessage(string oldName, string newName)
        {
            var message = _localizationService.GetTranslation("Notification.Success.FolderRenamed");

            return string.Format(message, oldName, newName);
        }

        public string GetFolderNotRenamedErrorMessage(string oldName)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FolderNotRenamed");

            return string.Format(message, oldName);
        }

        /// <summary>
        /// These three download-success keys are split by selection: both kinds, files only, or
        /// folders only. The caller picks which applies, and the key names end in "Download", not
        /// "Downloaded".
        /// </summary>
        public string GetFilesAndFoldersDownloadedSuccessMessage()
        {
            return _localizationService.GetTranslation("Notification.Success.FilesAndFoldersDownload");
        }

        public string GetFilesDownloadedSuccessMessage()
        {
            return _localizationService.GetTranslation("Notification.Success.FilesDownload");
        }

        public string GetFoldersDownloadedSuccessMessage()
        {
            return _localizationService.GetTranslation("Notification.Success.FoldersDownload");
        }

        public string GetDownloadFailedErrorMessage()
        {
            return _localizationService.GetTranslation("Notification.Error.DownloadFailed");
        }

        public string GetFilesBeingRestoredSuccessMessage()
        {
            return _localizationService.GetTranslation("Notification.Success.FilesBeingRestored");
        }

        public string GetFilesBeingBackedUpSuccessMessage()
        {
            return _localizationService.GetTranslation("Notification.Success.FilesBeingBackedUp");
        }

        public string GetSettingsUpdatedSuccessMessage()
        {
            return _localizationService.GetTranslation("Notification.Success.SettingsUpdated");
        }

        public string GetSettingsNotSyncedErrorMessage()
        {
            return _localizationService.GetTranslation("Notification.Error.SettingsNotSynced");
        }

        /// <summary>
        /// SafeSync off and on each have an error key and a success key, four getters in all, none
        /// of them formatted.
        /// </summary>
        public string GetSafeSyncOffErrorMessage()
        {
            return _localizationService.GetTranslation("Notification.Error.SafeSyncOff");
        }

        public string GetSafeSyncOffSuccessMessage()
        {
            return _localizationService.GetTranslation("Notification.Success.SafeSyncOff");
        }

        public string GetSafeSyncOnErrorMessage()
        {
            return _localizationService.GetTranslation("Notification.Error.SafeSyncOn");
        }

        public string GetSafeSyncOnSuccessMessage()
        {
            return _localizationService.GetTranslation("Notification.Success.SafeSyncOn");
        }

        public string GetItemDownloadedSuccessMessage(string name)
        {
            var message = _localizationService.GetTranslation("Notification.Success.ItemDownloaded");

            return string.Format(message, name);
        }

        /// <summary>
        /// {0} is the moved item's name and {1} the destination folder's name.
        /// </summary>
        public string GetItemMovedSuccessMessage(string name, string folderName)
        {
            var message = _localizationService.GetTranslation("Notification.Success.ItemMoved");

            return string.Format(message, name, folderName);
        }

        /// <summary>
        /// Move-success counterparts of the download trio above, keyed FilesAndFoldersMove,
        /// FilesMove and FoldersMove.
        /// </summary>
        public string GetFilesAndFoldersMovedSuccessMessage()
        {
            return _localizationService.GetTranslation("Notification.Success.FilesAndFoldersMove");
        }

        public string GetFilesMovedSuccessMessage()
        {
            return _localizationService.GetTranslation("Notification.Success.FilesMove");
        }

        public string GetFoldersMovedSuccessMessage()
        {
            return _localizationService.GetTranslation("Notification.Success.FoldersMove");
        }

        /// <summary>
        /// Notification.Info.* texts. The first three are plain, and FileClosed and FileModified
        /// insert a file name into {0}.
        /// </summary>
        public string GetWaitingForResponseFromMobileInfoMessage()
        {
            return _localizationService.GetTranslation("Notification.Info.WaitingForResponseFromMobile");
        }

        public string GetFinishingBackupSetupInfoMessage()
        {
            return _localizationService.GetTranslation("Notification.Info.FinishingBackupSetup");
        }

        public string GetBackupAlreadyEnabledInfoMessage()
        {
            return _localizationService.GetTranslation("Notification.Info.BackupAlreadyEnabled");
        }

        public string GetFileClosedInfoMessage(string fileName)
        {
            var message = _localizationService.GetTranslation("Notification.Info.FileClosed");

            return string.Format(message, fileName);
        }

        public string GetFileModifiedInfoMessage(string fileName)
        {
            var message = _localizationService.GetTranslation("Notification.Info.FileModified");

            return string.Format(message, fileName);
        }

        /// <summary>
        /// itemType goes into {0} exactly as given and is not localized here, so a localized word
        /// such as GetItemTypeName returns has to come from the caller.
        /// </summary>
        public string GetFailedToMoveErrorMessage(string itemType)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FailedMove");

            return string.Format(message, itemType);
        }

        /// <summary>
        /// {0} is itemType and {1} the name of the item already present at the target.
        /// </summary>
        public string GetFailedToMoveDuplicateItemErrorMessage(string itemType, string name)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FailedMoveDuplicateItem");

            return string.Format(message, itemType, name);
        }

        public string GetFailedToConnectToCloudErrorMessage(string cloudName)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FailedToConnectToCloud");

            return string.Format(message, cloudName);
        }

        public string GetFailedToDeleteItemErrorMessage(string name)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FailedToDeleteItem");

            return string.Format(message, name);
        }

        public string GetFailedToOpenItemErrorMessage(string name)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FailedToOpenItem");

            return string.Format(message, name);
        }

        public string GetFileAlreadyInUseErrorMessage(string name)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FileAlreadyInUse");

            return string.Format(message, name);
        }

        public string GetFailedToUploadErrorMessage(string name)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FailedToUpload");

            return string.Format(message, name);
        }

        /// <summary>
        /// The only plain entry in this run of Notification.Error getters; its neighbours each
        /// insert one name into {0}.
        /// </summary>
        public string GetFileStructureNotSyncedErrorMessage()
        {
            return _localizationService.GetTranslation("Notification.Error.FileStructureNotSynced");
        }

        public string GetFailedToRestoreFileErrorMessage(string name)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FailedToRestoreFile");

            return string.Format(message, name);
        }

        public string GetFileIsBrokenErrorMessage(string name)
        {
            var message = _localizationService.GetTranslation("Notification.Error.FileIsBroken");

            return string.Format(message, name);
        }

        /// <summary>
        /// The Request.Message.* getters from here supply the description text of
        /// MessageRequestFactory's dialogs, and none of them takes arguments.
        /// </summary>
        public string GetUnlockRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.Unlock");
        }

        public string GetEnableSafeSyncRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.EnableSafeSync");
        }

        public string GetDisableSafeSyncRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.DisableSafeSync");
        }

        public string GetDeleteFileRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.DeleteFile");
        }

        public string GetDeleteFolderRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.DeleteFolder");
        }

        public string GetDeleteItemsRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.DeleteItems");
        }

        public string GetReplaceFileRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.ReplaceFile");
        }

        public string GetReplaceFolderRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.ReplaceFolder");
        }

        public string GetSyncDeviceRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.SyncDevice");
        }

        public string GetSaveChangesToFileRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.SaveChangesToFile");
        }

        /// <summary>
        /// The three Export keys are paired with Common.Download* titles and the Common.Download
        /// button in MessageRequestFactory.
        /// </summary>
        public string GetExportFileRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.ExportFile");
        }

        public string GetExportFolderRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.ExportFolder");
        }

        public string GetExportItemsRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.ExportItems");
        }

        public string GetOpenFileRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.OpenFile");
        }

        public string GetFinishPairingRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.FinishPairing");
        }

        /// <summary>
        /// This description is paired with the Common.ReplaceSafe title; there is no separate
        /// ReplaceDevice title key.
        /// </summary>
        public string GetReplaceDeviceRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.ReplaceDevice");
        }

        public string GetAccessRequestMessage()
        {
            return _localizationService.GetTranslation("Request.Message.AccessRequest");
        }
    }
}
