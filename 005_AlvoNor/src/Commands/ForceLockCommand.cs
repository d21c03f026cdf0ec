/*
 * Locks the secure folder on demand in a fixed order: it stops all file watchers, cancels running
 * secure-folder tasks, locks the manifest and closes every open modal.
 */
using AlvoNor.Stores;
using BrariZo.Services;

namespace AlvoNor.Commands
{
	internal class ForceLockCommand : CommandBase
	{

		#region -- Private field ---------------------------------------------

		private readonly IFileWatcherStore _fileWatcherStore;
		private readonly ISecureFolderStore _secureFolderStore;
		private readonly IModalStack _modalStack;

		#endregion

		#region -- Constructors ----------------------------------------------

		public ForceLockCommand(IFileWatcherStore fileWatcherStore, ISecureFolderStore secureFolderStore, IModalStack modalStack)
		{
			_fileWatcherStore = fileWatcherStore;
			_secureFolderStore = secureFolderStore;
			_modalStack = modalStack;
		}

		#endregion

		#region -- Public methods --------------------------------------------

		/// <summary>Run the force lock command.</summary>
		/// <param name="parameter">True when inactivity timed the lock out, for the locked screen; else empty.</param>
		public override void Execute(object parameter)
		{
			// Watchers and tasks are stopped before the lock, so the manifest locks only after
			// background work has been told to stop.
			_fileWatcherStore.StopAll();
			_secureFolderStore.CancelAllTasks();

			// The pattern "parameter is true" yields true only for a boxed bool true; null, false
			// or any other object all pass false.
			_secureFolderStore.LockManifest(parameter is true);
			_modalStack.CloseAllModals();
		}

		#endregion
	}
}
