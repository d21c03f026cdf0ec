/*
 * Logs the user out. It shuts down activity tracking, background secure-folder work and file
 * watchers, then logs out of pairing, closes modals and notifies LoggedOut subscribers. Finally it
 * disposes the secure folder store and calls App.Logout.
 */
using AlvoNor.Services;
using AlvoNor.Stores;
using BrariZo.Services;
using System;

namespace AlvoNor.Commands
{
	/// <summary>Log the user out.</summary>
	internal class LogoutCommand : CommandBase
	{
		#region -- Private field ---------------------------------------------

		private readonly ActivityWatcher _activityWatcher;
		private readonly IFileWatcherStore _fileWatcherStore;
		private readonly ISecureFolderStore _secureFolderStore;
		private readonly IPairingService _pairingService;
		private readonly IModalStack _modalStack;

		#endregion

		#region -- Constructors ----------------------------------------------

		public LogoutCommand(
			ActivityWatcher activityWatcher,
			IFileWatcherStore fileWatcherStore,
			ISecureFolderStore secureFolderStore,
			IPairingService pairingService,
			IModalStack modalStack
		)
		{
			_activityWatcher = activityWatcher;
			_fileWatcherStore = fileWatcherStore;
			_secureFolderStore = secureFolderStore;
			_pairingService = pairingService;
			_modalStack = modalStack;
		}

		#endregion

		#region -- Events ----------------------------------------------------

		/// <summary>Triggers after user has been logged out</summary>
		public event Action LoggedOut;

		#endregion

		#region -- Public methods --------------------------------------------

		/// <summary>Log the user out.</summary>
		/// <param name="parameter">Empty parameter.</param>
		public override void Execute(object parameter)
		{
			// The timer, tasks and watchers are stopped first, so no background activity runs
			// while the session is torn down.
			_activityWatcher.StopTimer();
			_secureFolderStore.CancelAllTasks();
			_fileWatcherStore.StopAll();

			_pairingService.Logout();
			_modalStack.CloseAllModals();
			// Subscribers are notified before the store is disposed, so they run while it is still
			// undisposed.
			LoggedOut?.Invoke();

			_secureFolderStore.Dispose();

			// App.Logout runs last, after every local resource has been stopped or disposed.
			App.Logout();
		}

		#endregion
	}
}
