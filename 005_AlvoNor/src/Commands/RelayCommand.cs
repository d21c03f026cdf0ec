using System;
using System.Windows.Input;

namespace AlvoNor.Commands
{

	/// <summary>A command class for creation and reusing commands between classes.</summary>
	internal sealed class RelayCommand : ICommand
	{
		#region -- Private field -------------------------------------------

		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		#endregion

		#region -- Events --------------------------------------------------

		/// <summary>Track state of Child Can-Execute</summary>
		public event EventHandler CanExecuteChanged
		{
			// CommandManager holds RequerySuggested handlers weakly, so a subscriber must keep its
			// own strong reference to the handler or it may be collected.
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		#endregion

		#region -- Constructors ----------------------------------------------

		/// <summary>Initializes new instance of <see cref="RelayCommand"/>.</summary>
		/// <param name="execute">
		/// The execution logic. <br />
		/// <b>IMPORTANT: </b>If the action causes a close on the window to which the action was
		/// bound, save it's value before invoking this constructor.
		/// </param>
		public RelayCommand(Action<object> execute) : this(execute, null) { }

		/// <summary>Initializes new instance of <see cref="RelayCommand"/>.</summary>
		/// <param name="execute">The execution logic.</param>
		/// <param name="canExecute">The execution status logic.</param>
		public RelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		#endregion

		#region -- Public methods --------------------------------------------

		public bool CanExecute(object parameters)
		{
			// A null predicate means the command is always enabled.
			return _canExecute == null || _canExecute(parameters);
		}

		/// <summary>Execution of the command.</summary>
		/// <param name="parameters">Parameters on execution</param>
		public void Execute(object parameters)
		{
			// The execute action is not null-checked, so a null action throws
			// NullReferenceException here, not in the constructor.
			_execute(parameters);
		}

		#endregion
	}
}
