using AlvoNor.Stores;
using BrariZo.Factories;
using BrariZo.Models.RequestModels;
using BrariZo.Plugins;
using BrariZo.Providers;
using BrariZo.Services;
using System;
using System.Windows;
using System.Windows.Input;

namespace AlvoNor.Commands
{
	/// <summary>Set a backup storage for safe.</summary>
	/// <remarks>
	/// This runs AFTER SetCloudStorageCommand. It uses the parameter as the name of an existing
	/// store, sets it on the initialized plugin and then enables and restores the backup.
	/// </remarks>
	internal class SetCloudStorageStoreCommand : ICommand
	{
		#region -- Private field ---------------------------------------------

		private readonly ICloudStoragePluginProvider _cloudStoragePluginProvider;
		private readonly ISecureFolderStore _secureFolderStore;
		private readonly INotificationService _notificationService;
		private readonly IBackupService _backupService;
		private readonly ILocalizationFactory _localizationFactory;
		private readonly FinalizeCloudStorageSetupCommand _finalizeCloudStorageSetupCommand;

		#endregion

		#region -- Constructors ----------------------------------------------

		/// <summary>Initializes a new instance of <see cref="SetCloudStorageStoreCommand"/></summary>
		public SetCloudStorageStoreCommand(
			ICloudStoragePluginProvider cloudStoragePluginProvider,
			ISecureFolderStore secureFolderStore,
			INotificationService notificationService,
			IBackupService backupService,
			ILocalizationFactory localizationFactory,
			FinalizeCloudStorageSetupCommand finalizeCloudStorageSetupCommand)
		{
			_cloudStoragePluginProvider = cloudStoragePluginProvider;
			_secureFolderStore = secureFolderStore;
			_finalizeCloudStorageSetupCommand = finalizeCloudStorageSetupCommand;
			_notificationService = notificationService;
			_localizationFactory = localizationFactory;
			_backupService = backupService;
		}

		#endregion

		#region -- Events ----------------------------------------------------

		public event EventHandler CanExecuteChanged
		{
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		#endregion

		#region -- Public methods --------------------------------------------

		/// <summary>
		/// Enabled only for a non-null parameter, which Execute treats as the store name.
		/// </summary>
		public bool CanExecute(object parameter) => parameter != null;


		/// <summary>Command to set the cloud backup storage to be used.</summary>
		/// <param name="parameter">The parameter</param>
		public async void Execute(object parameter)
		{
			// This is checked first, so an already enabled backup is never pointed at another
			// store by this command.
			if (_backupService.GetBackupStatus())
			{
				_notificationService.Info(_localizationFactory.GetBackupAlreadyEnabledInfoMessage());
				return;
			}

			// This is fetched outside the try because the catch needs the plugin's name for its
			// message. A failure here is not caught by this method.
			ICloudStoragePluginProxy plugin = _cloudStoragePluginProvider.GetInitializedPlugin();

			try
			{
				// A non-string parameter becomes null through "as", and SetStore receives that
				// null.
				string name = parameter as string;
				plugin.SetStore(name);
				_secureFolderStore.EnableAndRestoreBackup();

				// The plugin is recorded in settings only after the store was set and the restore
				// was started without an exception.
				_finalizeCloudStorageSetupCommand.Execute(parameter);
			}
			catch
			{
				_notificationService.Error(
					_localizationFactory.GetFailedToConnectToCloudErrorMessage(plugin.GetName())
				);
			}
		}

		#endregion
	}
}
