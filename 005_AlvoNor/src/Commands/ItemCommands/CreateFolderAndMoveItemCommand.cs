using AlvoNor.Commands;
using Domain.Models;
using AlvoNor.Interfaces.Items;
using AlvoNor.Stores;
using System.Windows.Input;

namespace AlvoNor.Commands.ItemCommands
{
	/// <summary>Command to create new folder item and moves items into it.</summary>
	internal class CreateFolderAndMoveItemCommand : CommandBase, ICreateFolderAndMoveItemCommand, ICommand
	{
		#region -- Private fields --------------------------------------------

		private readonly ISecureFolderStore _secureFolderStore;

		#endregion

		#region -- Constructors ----------------------------------------------

		public CreateFolderAndMoveItemCommand(ISecureFolderStore secureFolderStore)
		{
			_secureFolderStore = secureFolderStore;
		}

		#endregion

		#region -- Public methods --------------------------------------------

		/// <summary>Create new folder and move items.</summary>
		/// <param name="parameter">Move item EventArgs.</param>
		public override void Execute(object parameter)
		{
			// Expects CreateFolderAndMoveItemEventArgs. Another type throws InvalidCastException,
			// and a null parameter throws NullReferenceException on args.Ids.
			var args = (CreateFolderAndMoveItemEventArgs)parameter;
			_secureFolderStore.CreateFolderAndMoveItems(args.Ids, args.TargetFolderName);
		}

		#endregion
	}
}
