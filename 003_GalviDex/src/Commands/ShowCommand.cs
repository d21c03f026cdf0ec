/*
 * Lets a bound command open the dashboard by queuing App.ActivateDashboard on the UI dispatcher at
 * ApplicationIdle priority; CanExecute always returns true.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace GalviDex.Commands;

/// <summary>
/// Command used for tray icon opening.
/// </summary>
public class ShowCommand : ICommand
{
    #region ICommand members

    public async void Execute(object? parameter)
    {
        await App.Current.Dispatcher.InvokeAsync(App.ActivateDashboard, DispatcherPriority.ApplicationIdle);
    }

    public bool CanExecute(object? parameter) => true;
    public event EventHandler? CanExecuteChanged;

    #endregion
}
