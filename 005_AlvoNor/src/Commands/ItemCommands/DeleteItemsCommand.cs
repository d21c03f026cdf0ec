using AlvoNor.Interfaces.Items;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using BrariZo.Factories;
using BrariZo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AlvoNor.Commands.ItemCommands
{
	/// <summary> Handles deletion of items in {<see cref="SecureFolderStore"/>}</summary>
	internal class DeleteItemsCommand
		: IDeleteItemsCommand,
		ICommand

	{
		#region -- Private field ---------------------------------------------

		private readonly ISecureFolderStore _secureFolderStore;
		private readonly INotificationService _notificationService;
		private readonly ILogger _logger;
		private readonly ILocalizationFactory _localizationFactory;

		#endregion

		#region -- Events ----------------------------------------------------

		/// <summary>Is triggered before items are deleted.</summary>
		public event Action Deleting;

		/// <summary>Triggered after items have been deleted.</summary>
		public event Action<IEnumerable<SecureFolderItemViewModel>> Deleted;

		/// <summary>Triggered when CanExecute state changes.</summary>
		public event EventHandler CanExecuteChanged;

		#endregion

		#region -- Constructors ----------------------------------------------

		/// <summary> Constructor for items deletion</summary>
		/// <param name="secureFolderStore"><see cref="SecureFolderStore"/></param>
		/// <param name="notificationService"><see cref="NotificationService"/></param>
		/// <param name="logger"><see cref="Logger"/></param>
		/// <param name="localizationFactory"><see cref="ILocalizationFactory"/></param>
		public DeleteItemsCommand(
			ISecureFolderStore secureFolderStore, INotificationService notificationService, ILogger logger, ILocalizationFactory localizationFactory
		)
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
		/// Collection of SecureFolderItemViewModel to delete.
		/// </param>
		/// <exception cref="ArgumentNullException">Value cannot be null. Parameter name: parameter</exception>
		public async void Execute(object parameter)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException(nameof(parameter));
			}

			#region -- Deleting Items ---------------------------------------
			var items = (IEnumerable<SecureFolderItemViewModel>)parameter;

			// The count is taken before the background task starts. For example, 3 items give the
			// plural message with 3, and 1 item gives that item's name.
			int count = items.Count();

			// The task is discarded, so Execute returns before deletion finishes. Deleting,
			// Deleted and the notifications all run on a thread-pool thread, not the UI thread.
			_ = Task.Run(async () =>
			{
				try
				{
					// Deleting fires inside the try, so an exception from its handlers is reported
					// as a failed delete.
					Deleting?.Invoke();

					await _secureFolderStore.DeleteItems(items);

					// With zero items, First throws here and again in the catch, so that second
					// exception leaves the discarded task.
					if (count > 1)
					{
						_notificationService.Success(
							_localizationFactory.GetItemsDeletedSuccessMessage(count)
						);
					}
					else
					{
						_notificationService.Success(
							_localizationFactory.GetItemDeletedSuccessMessage(items.First().Name)
						);
					}

					// Deleted fires only after the store call and the success notification both
					// succeeded.
					Deleted?.Invoke(items);
				}
				catch (Exception ex)
				{
					_logger.Log(ex);
					if (count > 1)
					{
						_notificationService.Error(_localizationFactory.GetItemsNotDeletedErrorMessage());
					}
					else
					{
						_notificationService.Error(
							_localizationFactory.GetItemNotDeletedErrorMessage(items.First().Name)
						);
					}
				}

			});
			#endregion
		}

		#endregion

	}
}
