/*
 * Provides an ICommand base whose CanExecute always returns true, so subclasses only need to
 * implement Execute.
 */
using System;
using System.Windows.Input;

namespace AlvoNor.Commands
{

	/// <summary>Base class for Commands</summary>
	public abstract class CommandBase : ICommand
	{
		public abstract void Execute(object parameter);

		public virtual event EventHandler CanExecuteChanged;

		public virtual bool CanExecute(object parameter)
		{
			return true;
		}
	}
}
