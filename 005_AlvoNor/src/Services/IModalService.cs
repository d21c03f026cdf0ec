/*
 * Contract for opening the app's modal dialogs: each method takes the data its dialog needs, such
 * as items, a device, a case flag or a key, and returns a view model of that dialog's own type, so
 * the caller keeps a handle on it. Several methods share a return type: both sign-in methods
 * return SignInToCloudModalViewModel, both move methods return MoveItemModalViewModel, and
 * ShowStorageLimitExceededMessageModal and OpenStorageLimitExceededMessageModal both return
 * StorageLimitExceededMessageModalViewModel.
 */
using System;
using System.Collections.Generic;
using AlvoNor.ViewModels.ModalViewModels;
using BrariZo.Models.UserDeviceResponseModels;
using System.Drawing.Printing;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Domain.Models;
using AlvoNor.Helpers;
using AlvoNor.ViewModels;
using BrariZo.Exceptions;
using BrariZo.Models;
using BrariZo.Models.ResponseModels;

namespace AlvoNor.Services;

internal interface IModalService
{
    /// <summary>
    /// Receives the folder, the export path and a key as raw bytes; no other method here takes a
    /// byte array.
    /// </summary>
    ExportAndReplaceFolderModalViewModel OpenDuplicateFolderExportedModal(SecureFolderItem folder,
        string exportPath,
        byte[] key);
    /// <summary>
    /// Takes the queued items as a List of the L8P8Data QueuedItem model rather than of
    /// SecureFolderItem.
    /// </summary>
    FailedUploadFilesModalViewModel OpenFailedUploadFilesModal(List<L8P8Data.Models.QueuedItem> queuedItems);
    TamperedFilesModalViewModel OpenTamperedFilesModal(List<SecureFolderItem> brokenFiles);
    FullCloudStorageMessageModalViewModel OpenFullCloudStorageMessage();
    StorageLimitExceededMessageModalViewModel ShowStorageLimitExceededMessageModal();
    /// <summary>
    /// The close, logout and lock cases are flag enums, so one call can pass several reasons
    /// combined, such as FileEdit | BackupProcess = 3.
    /// </summary>
    CloseAppWarningModalViewModel OpenCloseAppWarningModal(CloseAppCase closeCase);
    ForceLogoutModalViewModel OpenForceLogoutModal(ForceLogoutCase logoutCase);
    ForceLockModalViewModel OpenForceLockModal(ForceLockCase lockCase);
    LogoutModalViewModel OpenLogoutModal();
    SignInToCloudModalViewModel OpenSignInToCloudModal(UserDeviceModel userDevice);
    SignInToCloudModalViewModel OpenRetrySignInToCloudModal(UserDeviceModel userDevice);
    ReplaceDeviceWarningModalViewModel OpenReplaceDeviceWarningModal(UserDeviceModel userDevice);
    ReplaceDeviceRequestModalViewModel OpenReplaceDeviceRequestModal(UserDeviceModel userDevice);
    EnableSafeSyncModalViewModel OpenEnableSafeSyncModal();
    DisableSafeSyncModalViewModel OpenDisableSafeSyncModal();
    ForceReplaceModalViewModel OpenForceReplaceModal(UserDeviceModel userDevice);
    MoveItemModalViewModel OpenMoveItemsModal(Guid[] ids);
    MoveItemModalViewModel OpenMoveItemModal(Guid id);
    RenameItemModalViewModel OpenRenameItemModal(SecureFolderItemViewModel item);
    ConfirmExtensionChangeModalViewModel OpenConfirmExtensionChangeModal(SecureFolderItemViewModel item, string newName);
    DeleteItemModalViewModel OpenDeleteItemModal(SecureFolderItemViewModel item);
    DeleteItemsModalViewModel OpenDeleteItemsModal(IEnumerable<SecureFolderItemViewModel> items);
    StorageLimitExceededMessageModalViewModel OpenStorageLimitExceededMessageModal();
    ReplaceItemModalViewModel OpenReplaceItemModal(ItemInfo itemInfo);
}
