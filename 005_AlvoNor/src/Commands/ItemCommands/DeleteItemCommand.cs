using AlvoNor.Interfaces.Items;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using BrariZo.Factories;
using BrariZo.Services;
using System;
using System.Windows.Input;

namespace AlvoNor.Commands.ItemCommands
{
	/// <summary> Handles deletion of items in {<see cref="SecureFolderStore"/>}</summary>
	internal class DeleteItemCommand
		: IDeleteItemCommand,
		ICommand

	{
		#region -- Private field ---------------------------------------------

		private readonly ISecureFolderStore _secureFolderStore;
		private readonly INotificationService _notificationService;
		private readonly ILogger _logger;
		private readonly ILocalizationFactory _localizationFactory;

		#endregion

		#region -- Events ----------------------------------------------------

		/// <summary>Is triggered before item is deleted.</summary>
		public event Action<SecureFolderItemViewModel> ItemDeleting;

		/// <summary>Triggered after item has been deleted.</summary>
		public event Action<SecureFolderItemViewModel> ItemDeleted;

		/// <summary>Triggered when CanExecute state changes.</summary>
		public event EventHandler CanExecuteChanged;

		#endregion

		#region -- Constructors ----------------------------------------------

		/// <summary> Constructor for items deletion</summary>
		/// <param name="secureFolderStore"><see cref="SecureFolderStore"/></param>
		/// <param name="notificationService"><see cref="NotificationService"/></param>
		/// <param name="logger"><see cref="Logger"/></param>
		/// <param name="localizationFactory"><see cref="ILocalizationFactory"/></param>
		public DeleteItemCommand(
			ISecureFolderStore secureFolderStore, INotificationService notificationService, ILogger logger, ILocalizationFactory localizationFactory)
		{
			_secureFolderStore = secureFolderStore;
			_notificationService = notificationService;
			_logger = logger;
			_localizationFactory = localizationFactory;
		}

		#endregion

		#region -- Public methods -------------------------------------------

		/// <summary>Determines whether command is executable</summary>
		/// <param name="parameter">Not used</param>
		/// <returns>true if can execute</returns>
		public bool CanExecute(object parameter)
		{
			return true;
		}

		/// <summary>Executes the command.</summary>
		/// <param name="parameter">
		/// SecureFolderItemViewModel to delete.
		/// </param>
		/// <exception cref="ArgumentNullException">Value cannot be null. Parameter name: parameter</exception>
		public async void Execute(object parameter)
		{
			// Because Execute is async void, this exception does not return to the caller. It is
			// raised on the synchronization context instead.
			if (parameter == null)
			{
				throw new ArgumentNullException(nameof(parameter));
			}

			#region -- Deleting Item ---------------------------------------

			// The cast is outside the try, so a wrong type throws before ItemDeleting fires and is
			// not reported as a failed delete.
			var item = (SecureFolderItemViewModel)parameter;
			try
			{

				// ItemDeleting fires before the store call, even when the delete later fails or
				// returns false.
				ItemDeleting?.Invoke(item);
				// A false result raises no ItemDeleted event and shows no message, success or
				// error.
				if (await _secureFolderStore.DeleteItem(item.Id))
				{
					ItemDeleted?.Invoke(item);
					_notificationService.Success(
						_localizationFactory.GetItemDeletedSuccessMessage(item.Name)
					);
				}
			}
			catch (Exception ex)
			{
				_logger.Log(ex);
				_notificationService.Error(_localizationFactory.GetItemNotDeletedErrorMessage(item.Name));
			}
			#endregion
		}

		#endregion

	}
}
