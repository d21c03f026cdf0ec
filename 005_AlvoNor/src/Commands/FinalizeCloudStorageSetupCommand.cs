/*
 * Records which cloud storage plugin is in use by saving the assembly name of the provider's
 * already initialized plugin into the application settings. InitializeNewStorageCommand and
 * SetCloudStorageStoreCommand run it as their last step, and the parameter is ignored.
 */
using BrariZo.Plugins;
using BrariZo.Providers;
using BrariZo.Services;
using System;
using System.Windows;
using System.Windows.Input;

namespace AlvoNor.Commands
{
	internal class FinalizeCloudStorageSetupCommand : ICommand
	{

		#region -- Private fields --------------------------------------------

		private readonly ICloudStoragePluginProvider _cloudStoragePluginProvider;
		#endregion

		#region -- Constructors ----------------------------------------------

		public FinalizeCloudStorageSetupCommand(ICloudStoragePluginProvider cloudStoragePluginProvider)
		{
			_cloudStoragePluginProvider = cloudStoragePluginProvider;
		}

		#endregion

		#region -- Public properties -----------------------------------------

		public event EventHandler CanExecuteChanged;

		#endregion

		#region -- Public methods -------------------------------------------

		public bool CanExecute(object parameter)
		{
			return true;
		}

		/// <summary>Store the selected cloud storage plugin in the settings</summary>
		/// <param name="parameter">Not used</param>
		public async void Execute(object parameter)
		{
			// Relies on a plugin having been initialized earlier in the setup flow.
			ICloudStoragePluginProxy plugin = _cloudStoragePluginProvider.GetInitializedPlugin();

			string pluginAssemblyName = plugin.GetAssemblyName();

			Properties.Settings.Default.CloudStorage = pluginAssemblyName;

			// Save persists the changed setting beyond the current run of the application.
			Properties.Settings.Default.Save();
		}

		#endregion
	}
}
