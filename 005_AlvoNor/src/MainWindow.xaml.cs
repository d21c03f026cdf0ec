/*
 * Code-behind for the main window's custom title-bar buttons. Minimize and maximize change
 * WindowState directly, while the close button goes through Close(), so every close passes through
 * the Closing handler. That handler gives the cancel arguments to App.CheckAndCloseApp first, then
 * shuts the application down only if closing was neither cancelled nor flagged as coming from
 * code.
 */
using System.ComponentModel;
using AlvoNor.Helpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Windows;
using AlvoNor.Interfaces;
using Microsoft.Extensions.Logging;
using Sentry;
using System.Windows.Controls;
using FileSystemWatcher = System.IO.FileSystemWatcher;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Interop;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace AlvoNor;

#region MainWindow

public partial class MainWindow : Window, IL8P8Window
{
    public MainWindow()
    {
        InitializeComponent();
        // Runs after InitializeComponent, so the XAML content is already loaded when the updater
        // starts.
        this.InitializeUpdater();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
    }

    #region Window Commands

    private void MinimizeButtonClick(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void MaximizeButtonClick(object sender, RoutedEventArgs e)
    {
        // Toggle: Maximized goes to Normal, while Normal or Minimized goes to Maximized.
        if(WindowState == WindowState.Maximized)
        {
            WindowState = WindowState.Normal;
        } else
        {
            WindowState = WindowState.Maximized;
        }
    }

    /// <summary>
    /// Closes the window, so _MainWindow_Closing decides: it keeps the app open while work runs.
    /// </summary>
    private void CloseButtonClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void _MainWindow_Closing(object sender, CancelEventArgs e)
    {
        try
        {
            App.CheckAndCloseApp(e);
            // e.Cancel is read only after the check, so a cancel set there keeps the app running.
            if (!e.Cancel && !App.ClosingFromCode)
            {
                Application.Current?.Shutdown();
            }
        }
        catch
        {
            // Any exception from the check still ends the application instead of escaping the
            // Closing event.
            Application.Current?.Shutdown();
        }
    }


    #endregion

}
#endregion
