using System;
using System.Windows;
using System.Windows.Input;

namespace AlvoNor.Commands
{
	/// <summary>Activates the required app window</summary>
	public class ShowCommand : ICommand
	{
		#region -- Public Methods --------------------------------------------

		/// <summary>Activates the required app window</summary>
		/// <param name="parameter">The not used parameter</param>
		public async void Execute(object parameter)
		{
			// ApplicationIdle priority defers activation until the dispatcher has finished pending
			// input and rendering work.
			await Application.Current.Dispatcher.InvokeAsync(
				App.ActivateRequiredWindow,
				System.Windows.Threading.DispatcherPriority.ApplicationIdle
			);
		}
		#endregion

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public event EventHandler CanExecuteChanged;
	}
}
