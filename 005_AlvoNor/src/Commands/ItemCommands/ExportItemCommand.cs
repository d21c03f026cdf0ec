/*
 * Exports one secure folder item. It asks the helper service for a target path, closes the item's
 * actions and hands the item id and path to the store.
 */
using AlvoNor.Interfaces.Items;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using BrariZo.Services;
using System;

namespace AlvoNor.Commands.ItemCommands
{
	internal sealed class ExportItemCommand : CommandBase, IExportItemCommand
	{

		#region -- Private fields --------------------------------------------

		private readonly ISecureFolderStore _secureFolderStore;
		private readonly IHelperService _helperService;
		#endregion

		#region -- Constructors ----------------------------------------------

		public ExportItemCommand(ISecureFolderStore secureFolderStore, IHelperService helperService)
		{
			_secureFolderStore = secureFolderStore;
			_helperService = helperService;
		}

		#endregion

		#region -- Public methods --------------------------------------------

		/// <summary>Export the secure folder item.</summary>
		/// <param name="parameter">The secure folder item view model.</param>
		/// <remarks>The item's actions are closed before the export starts.</remarks>
		public override void Execute(object parameter)
		{
			if (parameter == null)
			{
				// A null parameter throws before any export path is requested.
				throw new ArgumentNullException(nameof(parameter));
			}

			string path = _helperService.GetExportPath();
			if (string.IsNullOrEmpty(path))
			{
				// A null or empty path ends the command before the item is changed or exported.
				return;
			}

			SecureFolderItemViewModel item = (SecureFolderItemViewModel)parameter;
			// The parameter must be a SecureFolderItemViewModel, otherwise the cast above throws;
			// the actions flag is cleared before the export is started.
			item.ActionsOpened = false;
			_secureFolderStore.ExportItem(item.Id, path);
		}

		#endregion

	}
}
