using CloudStoragePlugin;
using AlvoNor.Services;
using BrariZo.Factories;
using BrariZo.Models.RequestModels;
using BrariZo.Plugins;
using BrariZo.Providers;
using BrariZo.Services;
using System;
using System.Windows;

namespace AlvoNor.Commands
{
	/// <summary>Add a new Cloud backup storage for the secure folder.</summary>
	/// <remarks>
	/// <b>IMPORTANT: </b>This is run on the first steps of backup setup.<br />
	/// This requests the key from the mobile application, asks for user authentication
	/// on the selected service and makes sure the user has space to store the current
	/// size of safe sync.
	/// </remarks>
	internal class SetCloudStorageCommand : CommandBase
	{

		#region -- Private field ---------------------------------------------

		private readonly ICloudStoragePluginProvider _cloudStoragePluginProvider;
		private readonly INotificationService _notificationService;
		private readonly IPhoneService _phoneService;
		private readonly ILogger _logger;
		private readonly IModalService _modalService;
		private readonly IBackupService _backupService;
		private readonly ISecureFolderService _secureFolderService;
		private readonly InitializeNewStorageCommand _initializeNewStorageCommand;
		private readonly IMessageRequestFactory _messageRequestFactory;
		private readonly ILocalizationFactory _localizationFactory;

		#endregion

		#region -- Constructors ----------------------------------------------

		/// <summary>Add new cloud backup storage command</summary>
		/// <param name="cloudStoragePluginProvider">Cloud backup storage to initialize</param>
		/// <param name="notificationService">Notification service</param>
		/// <param name="phoneService">Service that talks to the mobile application</param>
		/// <param name="messageRequestFactory">Message request factory</param>
		/// <param name="modalService">Modal service</param>
		/// <param name="logger">Logging service</param>
		/// <param name="initializeNewStorageCommand">Initialize new cloud backup storage</param>
		/// <param name="backupService">Backup service</param>
		/// <param name="secureFolderService">Secure folder service</param>
		/// <param name="localizationFactory">Localization factory</param>
		public SetCloudStorageCommand(
			ICloudStoragePluginProvider cloudStoragePluginProvider,
			INotificationService notificationService,
			IPhoneService phoneService,
			IMessageRequestFactory messageRequestFactory,
			IModalService modalService,
			ILogger logger,
			InitializeNewStorageCommand initializeNewStorageCommand,
			IBackupService backupService,
			ISecureFolderService secureFolderService,
			ILocalizationFactory localizationFactory
		)
		{
			_cloudStoragePluginProvider = cloudStoragePluginProvider;
			_notificationService = notificationService;
			_phoneService = phoneService;
			_modalService = modalService;
			_logger = logger;
			_initializeNewStorageCommand = initializeNewStorageCommand;
			_backupService = backupService;
			_messageRequestFactory = messageRequestFactory;
			_secureFolderService = secureFolderService;
			_localizationFactory = localizationFactory;
		}

		#endregion

		#region -- Public methods --------------------------------------------

		/// <summary>Add a new cloud backup storage.</summary>
		/// <param name="parameter">Parameter passed on to the storage initialization</param>
		public override async void Execute(object parameter)
		{
			// Any failure while getting the key ends setup; it is logged and reported as the
			// backup setup error, as InitializeNewStorageCommand does.
			try
			{
				// The user's silent-toggle setting is passed as the key request's silent flag.
				bool isSilentToggled = Properties.Settings.Default.ToggleBackupSilent;
				GetMySafeMessageRequest getSafeSyncRequest = _messageRequestFactory.CreateEnableSafeSyncRequest();

				await _phoneService.GetSecureFolderKey(getSafeSyncRequest, isSilentToggled);
			}
			catch (Exception ex)
			{
				_logger.Log(ex);
				_notificationService.Error(_localizationFactory.GetSafeSyncOnErrorMessage());
				return;
			}

			// This is outside the try, so a failure initializing the plugin is not reported by
			// this method's catch.
			ICloudStoragePlugin cloudStoragePlugin = _cloudStoragePluginProvider.InitializePlugin("GoogleDrive");

			try
			{
				// Authentication happens before the backup-status check, so a user with backup
				// already enabled still authenticates and then only sees the info message.
				ICloudStoragePlugin.AuthenticationResult auth = await cloudStoragePlugin.Authenticate("");
				// The app is brought back to the front once Authenticate returns, whether or not
				// it succeeded.
				App.BringToTop();

				if (_backupService.GetBackupStatus())
				{
					_notificationService.Info(_localizationFactory.GetBackupAlreadyEnabledInfoMessage());
					return;
				}

				if (auth.Success)
				{
					ICloudStoragePlugin.UserInfo userInfo = await cloudStoragePlugin.GetUserInfo();

					// A storage that reports no capacity skips the space check entirely.
					if (userInfo.Capacity.HasValue)
					{
						// Example: capacity 15 GB and 14 GB used leave 1 GB. A safe using 2 GB
						// then opens the full-storage message. If UsedSize is null, remaining is
						// null.
						long? remaining = userInfo.Capacity - userInfo.UsedSize;
						long used = _secureFolderService.GetUsedStorageSize();

						// With remaining null, the lifted comparison is false, so setup continues.
						if (remaining < used)
						{
							_modalService.OpenFullCloudStorageMessage();
							return;
						}
					}

					// InitializeNewStorageCommand.Execute is async void and is not awaited. Its
					// failures are reported by that command, not by the catch below.
					_initializeNewStorageCommand.Execute(parameter);
				}
				else
				{
					ShowErrorMessage(cloudStoragePlugin);
				}
			}
			catch (Exception ex)
			{
				ShowErrorMessage(cloudStoragePlugin);
				_logger.Log(ex);
			}
		}

		private void ShowErrorMessage(ICloudStoragePlugin plugin)
		{
			_notificationService.Error(_localizationFactory.GetFailedToConnectToCloudErrorMessage(plugin.GetName()));
		}
		#endregion
	}
}
