using GalviDex.ViewModels;
using System.ComponentModel;
using System.Windows;

namespace GalviDex.Views;

/// <summary>
/// Shows what the browser host has told the agent. Closing it hides it; the agent keeps running in
/// the tray.
/// </summary>
public partial class DashboardWindow : Window
{
    public DashboardWindow(DashboardViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Application.Shutdown ignores the cancel, so the window still closes on exit.
        e.Cancel = true;
        Hide();
        base.OnClosing(e);
    }
}
