/*
 * Opens every app modal the same way. CreateModal resolves the view model from the application
 * host's service container. The Open method then fills in the data that modal needs, pushes it
 * onto the shared modal stack, and returns it so the caller can react to its result. Warning
 * modals that carry a message pick localized text through a case enum.
 */
using Domain.Models;
using L8P8Data.Models;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using AlvoNor.ViewModels.ModalViewModels;
using BrariZo.Factories;
using BrariZo.Models;
using BrariZo.Models.UserDeviceResponseModels;
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace AlvoNor.Services
{
    class ModalService : IModalService
    {
        /// <summary>
        /// Shared stack that every Open method pushes onto; this class never pops from it.
        /// </summary>
        private readonly IModalStack _modalStack;
        private readonly ILocalizationFactory _localizationFactory;

        public ModalService(IModalStack modalStack, ILocalizationFactory localizationFactory)
        {
            _modalStack = modalStack;
            _localizationFactory = localizationFactory;
        }


        /// <summary>
        /// Data is set before Push, so the modal is complete by the time the stack exposes it.
        /// </summary>
        public FailedUploadFilesModalViewModel OpenFailedUploadFilesModal(List<QueuedItem> queuedItems)
        {
            var modal = CreateModal<FailedUploadFilesModalViewModel>();

            modal.QueuedItems = queuedItems;

            _modalStack.Push(modal);
            return modal;
        }
        /// <summary>
        /// Tampered files are given as model items rather than view models, unlike the rename and
        /// delete modals.
        /// </summary>
        public TamperedFilesModalViewModel OpenTamperedFilesModal(List<SecureFolderItem> brokenFiles)
        {
            var modal = CreateModal<TamperedFilesModalViewModel>();

            modal.TamperedFiles = brokenFiles;

            _modalStack.Push(modal);
            return modal;
        }

        /// <summary>
        /// Stores the folder, export path and key on the modal before pushing it; none of them is
        /// checked for null here.
        /// </summary>
        public ExportAndReplaceFolderModalViewModel OpenDuplicateFolderExportedModal(SecureFolderItem folder, string exportPath, byte[] key)
        {
            var modal = CreateModal<ExportAndReplaceFolderModalViewModel>();

            modal.DuplicateFolder = folder;
            modal.ExportPath = exportPath;
            modal.Key = key;

            _modalStack.Push(modal);
            return modal;
        }

        /// <summary>
        /// Does the same steps as OpenStorageLimitExceededMessageModal, so either name opens an
        /// identical modal.
        /// </summary>
        public StorageLimitExceededMessageModalViewModel ShowStorageLimitExceededMessageModal()
        {
            var modal = CreateModal<StorageLimitExceededMessageModalViewModel>();
            _modalStack.Push(modal);

            return modal;
        }
        public FullCloudStorageMessageModalViewModel OpenFullCloudStorageMessage()
        {
            var modal = CreateModal<FullCloudStorageMessageModalViewModel>();
            _modalStack.Push(modal);

            return modal;
        }

        /// <summary>
        /// Called with the reason the app is busy; the reason only selects the message text.
        /// </summary>
        public CloseAppWarningModalViewModel OpenCloseAppWarningModal(CloseAppCase closeCase)
        {
            var modal = CreateModal<CloseAppWarningModalViewModel>();

            // The switch has no default, so a case that is not listed leaves Message at whatever
            // value the view model starts with.
            switch (closeCase)
            {
                case CloseAppCase.BackupProcess:
                    modal.Message = _localizationFactory.GetClosingAppWhileBackingUpMessage();
                    break;
                case CloseAppCase.UploadProcess:
                    modal.Message = _localizationFactory.GetClosingAppWhileUploadingMessage();
                    break;
                case CloseAppCase.FileEdit:
                    modal.Message = _localizationFactory.GetClosingAppWhileEditingMessage();
                    break;
            }
            _modalStack.Push(modal);
            return modal;
        }
        /// <summary>
        /// The plain logout modal gets no message, unlike the forced variants.
        /// </summary>
        public LogoutModalViewModel OpenLogoutModal()
        {
            var modal = CreateModal<LogoutModalViewModel>();
            _modalStack.Push(modal);
            return modal;
        }
        public ForceLogoutModalViewModel OpenForceLogoutModal(ForceLogoutCase logoutCase)
        {
            var modal = CreateModal<ForceLogoutModalViewModel>();

            switch (logoutCase)
            {
                // Each logout case maps to its own localized message; for example, UploadProcess
                // maps to GetLogoutWhileUploadingMessage.
                case ForceLogoutCase.BackupProcess:
                    modal.Message = _localizationFactory.GetLogoutWhileBackingUpMessage();
                    break;
                case ForceLogoutCase.UploadProcess:
                    modal.Message = _localizationFactory.GetLogoutWhileUploadingMessage();
                    break;
                case ForceLogoutCase.FileEdit:
                    modal.Message = _localizationFactory.GetLogoutWhileEditingMessage();
                    break;
            }
            _modalStack.Push(modal);
            return modal;
        }
        public ForceLockModalViewModel OpenForceLockModal(ForceLockCase lockCase)
        {
            var modal = CreateModal<ForceLockModalViewModel>();

            // Same mapping as the close and logout cases, but with the lock messages; unlisted
            // cases leave Message unset.
            switch (lockCase)
            {
                case ForceLockCase.BackupProcess:
                    modal.Message = _localizationFactory.GetLockWhileBackingUpMessage();
                    break;
                case ForceLockCase.UploadProcess:
                    modal.Message = _localizationFactory.GetLockWhileUploadingMessage();
                    break;
                case ForceLockCase.FileEdit:
                    modal.Message = _localizationFactory.GetLockWhileEditingMessage();
                    break;
            }
            _modalStack.Push(modal);
            return modal;
        }
        /// <summary>
        /// The device is handed over through SetUserDevice rather than through a property
        /// assignment.
        /// </summary>
        public SignInToCloudModalViewModel OpenSignInToCloudModal(UserDeviceModel userDevice)
        {
            var modal = CreateModal<SignInToCloudModalViewModel>();
            modal.SetUserDevice(userDevice);

            _modalStack.Push(modal);
            return modal;
        }
        public SignInToCloudModalViewModel OpenRetrySignInToCloudModal(UserDeviceModel userDevice)
        {
            // Resolves the retry variant but returns it as SignInToCloudModalViewModel, which
            // compiles only because the retry type derives from it.
            var modal = CreateModal<RetrySignInToCloudModalViewModel>();
            modal.SetUserDevice(userDevice);

            _modalStack.Push(modal);
            return modal;
        }

        public ReplaceDeviceWarningModalViewModel OpenReplaceDeviceWarningModal(UserDeviceModel userDevice)
        {
            var modal = CreateModal<ReplaceDeviceWarningModalViewModel>();
            modal.SetUserDevice(userDevice);

            _modalStack.Push(modal);
            return modal;
        }
        public ReplaceDeviceRequestModalViewModel OpenReplaceDeviceRequestModal(UserDeviceModel userDevice)
        {
            var modal = CreateModal<ReplaceDeviceRequestModalViewModel>();
            modal.SetUserDevice(userDevice);
  
            _modalStack.Push(modal);
            return modal;
        }
        /// <summary>
        /// The enable and disable sync modals take no input; they are only resolved and pushed.
        /// </summary>
        public EnableSafeSyncModalViewModel OpenEnableSafeSyncModal()
        {
            var modal = CreateModal<EnableSafeSyncModalViewModel>();
            _modalStack.Push(modal);

            return modal;
        }
        public DisableSafeSyncModalViewModel OpenDisableSafeSyncModal()
        {
            var modal = CreateModal<DisableSafeSyncModalViewModel>();
            _modalStack.Push(modal);
            return modal;
        }
        /// <summary>
        /// Follows the same device-carrying pattern as the sign-in and replace-device modals.
        /// </summary>
        public ForceReplaceModalViewModel OpenForceReplaceModal(UserDeviceModel userDevice)
        {
            var modal = CreateModal<ForceReplaceModalViewModel>();
            modal.SetUserDevice(userDevice);

            _modalStack.Push(modal);
            return modal;
        }
        /// <summary>
        /// Both move methods build MoveItemEventArgs from an id array with a null second argument;
        /// the single-id form wraps its id, so a Guid g becomes new[] { g }.
        /// </summary>
        public MoveItemModalViewModel OpenMoveItemsModal(Guid[] ids)
        {
            var modal = CreateModal<MoveItemModalViewModel>();
            modal.ItemEventArgs = new MoveItemEventArgs(ids, null);
            _modalStack.Push(modal);

            return modal;
        }
        public MoveItemModalViewModel OpenMoveItemModal(Guid id)
        {
            var modal = CreateModal<MoveItemModalViewModel>();
            modal.ItemEventArgs = new MoveItemEventArgs(new[] { id }, null);
            _modalStack.Push(modal);

            return modal;
        }
        public RenameItemModalViewModel OpenRenameItemModal(SecureFolderItemViewModel item)
        {
            var modal = CreateModal<RenameItemModalViewModel>();
            modal.ItemToRename = item;
            _modalStack.Push(modal);

            return modal;
        }
        /// <summary>
        /// The single delete sets SelectedItem, while the multi-item form below sets SelectedItems;
        /// that sequence is assigned as given and not enumerated here.
        /// </summary>
        public DeleteItemModalViewModel OpenDeleteItemModal(SecureFolderItemViewModel item)
        {
            var modal = CreateModal<DeleteItemModalViewModel>();
            modal.SelectedItem = item;
            _modalStack.Push(modal);

            return modal;
        }
        public DeleteItemsModalViewModel OpenDeleteItemsModal(IEnumerable<SecureFolderItemViewModel> items)
        {
            var modal = CreateModal<DeleteItemsModalViewModel>();
            modal.SelectedItems = items;
            _modalStack.Push(modal);

            return modal;
        }
        public StorageLimitExceededMessageModalViewModel OpenStorageLimitExceededMessageModal()
        {
            var modal = CreateModal<StorageLimitExceededMessageModalViewModel>();
            _modalStack.Push(modal);

            return modal;
        }
        /// <summary>
        /// The duplicate's info is the only input the replace modal receives.
        /// </summary>
        public ReplaceItemModalViewModel OpenReplaceItemModal(ItemInfo itemInfo)
        {
            var modal = CreateModal<ReplaceItemModalViewModel>();
            modal.DuplicateItemInfo = itemInfo;
            _modalStack.Push(modal);

            return modal;
        }
        /// <summary>
        /// Passes the item and the proposed name without checking here whether the extension
        /// actually differs.
        /// </summary>
        public ConfirmExtensionChangeModalViewModel OpenConfirmExtensionChangeModal(SecureFolderItemViewModel item, string newName)
        {
            var modal = CreateModal<ConfirmExtensionChangeModalViewModel>();
            modal.ItemToRename = item;
            modal.NewName = newName;
            _modalStack.Push(modal);

            return modal;
        }

        /// <summary>
        /// Resolves through the static App.AppHost container rather than an injected provider.
        /// GetRequiredService throws InvalidOperationException when T is not registered, so every
        /// modal type opened here must be registered.
        /// </summary>
        private T CreateModal<T>() where T : ModalViewModelBase
        {
            return App.AppHost.Services.GetRequiredService<T>();
        }
    }
}
