/*
 * Completes backup setup. After an info notice, it fetches the secure folder key from the phone
 * and prepares a per-user backup folder through the initialized cloud plugin. It then stores the
 * cloud account email on the device record, enables backup with the key, and finally runs
 * FinalizeCloudStorageSetupCommand to save the plugin choice. Every step is awaited in sequence
 * inside one try, so any failure skips the remaining steps, is logged and shows the sync error
 * notification.
 */
using CloudStoragePlugin;
using AlvoNor.Stores;
using BrariZo.Factories;
using BrariZo.Models.ResponseModels;
using BrariZo.Plugins;
using BrariZo.Providers;
using BrariZo.Services;
using System;

namespace AlvoNor.Commands
{
	/// <summary>Initialize a new cloud backup storage.</summary>
	/// <remarks>
	/// This initializes the needed backup structure in the users cloud storage.
	/// This also enables backup.
	/// </remarks>
	internal class InitializeNewStorageCommand : CommandBase
	{

		#region -- Private field ---------------------------------------------

		private readonly ICloudStoragePluginProvider _cloudStoragePluginProvider;
		private readonly INotificationService _notificationService;
		private readonly IPhoneService _phoneService;
		private readonly IUserService _userService;
		private readonly ISecureFolderStore _secureFolderStore;
		private readonly FinalizeCloudStorageSetupCommand _finalizeCloudStorageSetupCommand;
		private readonly ILogger _logger;
		private readonly IUserDeviceService _userDeviceService;
		private readonly ILocalizationFactory _localizationFactory;

		#endregion

		#region -- Constructors ----------------------------------------------

		public InitializeNewStorageCommand(
			ICloudStoragePluginProvider cloudStoragePluginProvider,
			INotificationService notificationService,
			IPhoneService phoneService,
			IUserService userService,
			ISecureFolderStore secureFolderStore,
			ILocalizationFactory localizationFactory,
			ILogger logger,
			IUserDeviceService userDeviceService,
			FinalizeCloudStorageSetupCommand finalizeCloudStorageSetupCommand)
		{
			_cloudStoragePluginProvider = cloudStoragePluginProvider;
			_notificationService = notificationService;
			_phoneService = phoneService;
			_userService = userService;
			_secureFolderStore = secureFolderStore;
			_finalizeCloudStorageSetupCommand = finalizeCloudStorageSetupCommand;
			_logger = logger;
			_userDeviceService = userDeviceService;
			_localizationFactory = localizationFactory;
		}

		#endregion

		#region -- Public methods -------------------------------------------

		/// <summary>Initialize the Backup.</summary>
		/// <param name="parameter">Parameter passed on to finalize the setup</param>
		public override async void Execute(object parameter)
		{
			try
			{
				_notificationService.Info(_localizationFactory.GetFinishingBackupSetupInfoMessage());
				// The key is fetched before any cloud call, so if this throws, nothing is created
				// in cloud storage.
				GetSecureFolderKeyResponse keyRes = await _phoneService.GetSecureFolderKey(false);

				ICloudStoragePluginProxy cloudStoragePlugin = _cloudStoragePluginProvider.GetInitializedPlugin();

				string userId = _userService.GetUserId().ToString();
				// The folder name is "MySafe-" followed by whatever the user id formats to with
				// ToString.
				string backupFolder = "MySafe-" + userId;
				Guid appId = _userDeviceService.GetOrCreateDeviceId();

				// The device Guid is upper-cased, since Guid.ToString gives lower-case hex by
				// default.
				await cloudStoragePlugin.InitializeStore(backupFolder, appId.ToString().ToUpper());
				ICloudStoragePlugin.UserInfo userInfo = await cloudStoragePlugin.GetUserInfo();
				await _userDeviceService.UpdateUserDeviceCloudEmail(userInfo.Email);
				// Backup is enabled only after the store exists and the email is recorded; the
				// plugin's assembly name identifies which plugin the backup uses.
				await _secureFolderStore.EnableBackup(keyRes.Data.GetKey(), cloudStoragePlugin.GetAssemblyName());

				// Finalize runs last, so the plugin setting is saved only when every earlier step
				// succeeded.
				_finalizeCloudStorageSetupCommand.Execute(parameter);
			}
			catch (Exception ex)
			{
				// Execute is async void, so failures from the awaited calls are handled here, with
				// one generic message covering every step.
				_logger.Log(ex);
				_notificationService.Error(_localizationFactory.GetSafeSyncOnErrorMessage());
			}
		}

		#endregion
	}
}
