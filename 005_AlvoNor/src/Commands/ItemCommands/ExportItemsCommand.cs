/*
 * Exports several secure folder items. Once a destination path is chosen, it describes the
 * selection to the phone, obtains the secure folder key from it, and passes the item ids, path and
 * key to the store. Errors inside the try are logged and reported as a download failure. A null
 * parameter throws, and an empty path silently ends the command.
 */
using AlvoNor.Interfaces.Items;
using AlvoNor.Properties;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using BrariZo.Factories;
using BrariZo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace AlvoNor.Commands.ItemCommands
{
	/// <summary>Handles exporting of the items.</summary>
	internal sealed class ExportItemsCommand : CommandBase, IExportItemsCommand, ICommand
	{
		#region -- Private fields --------------------------------------------

		private readonly ISecureFolderStore _secureFolderStore;
		private readonly IPhoneService _phoneService;
		private readonly IHelperService _helperService;
		private readonly INotificationService _notificationService;
		private readonly ILogger _logger;
		private readonly IMessageRequestFactory _messageRequestFactory;
		private readonly ILocalizationFactory _localizationFactory;

		#endregion

		#region -- Constructors ----------------------------------------------

		/// <summary>Exports safe folder items.</summary>
		/// <param name="secureFolderStore">Secure folder store</param>
		/// <param name="phoneService">Phone service that communicates with mobile application.</param>
		/// <param name="helperService">Service for file related tasks.</param>
		/// <param name="notificationService">The notification service.</param>
		/// <param name="logger">The logger service</param>
		/// <param name="messageRequestFactory">Message request for mobile service.</param>
		/// <param name="localizationFactory">Localization factory.</param>
		public ExportItemsCommand(
			ISecureFolderStore secureFolderStore,
			IPhoneService phoneService,
			IHelperService helperService,
			INotificationService notificationService,
			ILogger logger,
			IMessageRequestFactory messageRequestFactory,
			ILocalizationFactory localizationFactory
		)
		{
			_secureFolderStore = secureFolderStore;
			_phoneService = phoneService;
			_helperService = helperService;
			_notificationService = notificationService;
			_logger = logger;
			_messageRequestFactory = messageRequestFactory;
			_localizationFactory = localizationFactory;
		}

		#endregion

		#region -- Public methods --------------------------------------------

		/// <summary>Execute the export items.</summary>
		/// <param name="parameter">The items to export.</param>
		/// <exception cref="ArgumentNullException">Parameter is null</exception>
		public override async void Execute(object parameter)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException(nameof(parameter));
			}

			string path = _helperService.GetExportPath();
			if (string.IsNullOrEmpty(path))
			{
				return;
			}

			var items = (IEnumerable<SecureFolderItemViewModel>)parameter;
			try
			{
				// multiSelect is true only for two or more items.
				bool multiSelect = items.Count() > 1;
				// Both flags use Any: this one is true when at least one folder is selected, the
				// next when at least one file is; a folder plus a file sets both to true, and an
				// empty selection sets both to false.
				bool onlyFoldersSelected = items.Any(i => i.IsFolder);
				bool onlyFilesSelected = items.Any(i => !i.IsFolder);

				// The request built from these three flags is what the phone is sent when asking
				// for the key.
				var getSafeSyncRequestMessage = _messageRequestFactory.CreateExportItemsRequest(
					multiSelect, onlyFoldersSelected, onlyFilesSelected
				);

				// The DownloadFileSilent setting is sent along with the request; the store is
				// called only after the phone has answered with the key.
				byte[] key = (await _phoneService.GetSecureFolderKey(
					getSafeSyncRequestMessage, Settings.Default.DownloadFileSilent)).Data.GetKey();

				// ToArray copies the ids, so the store gets a fixed list rather than a lazy query
				// over the source collection.
				Guid[] ids = items.Select(item => item.Id).ToArray();

				_secureFolderStore.ExportItems(ids, path, key);
			}
			catch (Exception ex)
			{
				// Execute is async void, so errors from the key request are handled here rather
				// than reaching the caller.
				_logger.Log(ex);
				_notificationService.Error(_localizationFactory.GetDownloadFailedErrorMessage());
			}
		}

		#endregion
	}
}
