/*
 * A generic WPF command that delegates to a navigation service. Execute calls Navigate, and
 * CanExecute returns whatever CanNavigate reports; the parameter is ignored in both.
 */
using AlvoNor.Services;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using System;
using System.Windows.Input;

namespace AlvoNor.Commands
{

	/// <summary>Command that changes the current base view.</summary>
	/// <typeparam name="TViewModel">View model to change to.</typeparam>
	/// <typeparam name="TStore">The source or data store</typeparam>
	internal class NavigateCommand<TViewModel, TStore> : INavigateCommand<TViewModel, TStore>, ICommand
		where TViewModel : ViewModelBase where TStore : INavigationStore
	{
		#region -- Private field ---------------------------------------------

		private readonly INavigationService<TViewModel, TStore> _navigationService;

		#endregion

		#region -- Constructors ----------------------------------------------

		public NavigateCommand(INavigationService<TViewModel, TStore> navigationService)
		{
			_navigationService = navigationService;
		}

		#endregion

		#region -- Public methods --------------------------------------------

		public void Execute(object parameter)
		{
			_navigationService.Navigate();
		}

		/// <summary>
		/// Routing to CommandManager.RequerySuggested makes WPF re-query CanExecute on its own
		/// triggers, such as input or focus changes, instead of on an explicit raise.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public bool CanExecute(object parameter)
		{
			return _navigationService.CanNavigate();
		}

		#endregion
	}
}
