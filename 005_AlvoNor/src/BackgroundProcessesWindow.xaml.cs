/*
 * Resolves its view model from the app host's services, binds it as the data context and disposes
 * it once the window closes.
 */
using System.Windows;
using AlvoNor.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace AlvoNor;

/// <summary>
/// Hidden developer window listing the background processes (AppViewModel.OpenBackgroundProcesses).
/// </summary>
public partial class BackgroundProcessesWindow : Window
{
    public BackgroundProcessesWindow()
    {
        InitializeComponent();
        // App.AppHost must be built before this window is created.
        var viewModel = App.AppHost!.Services.GetRequiredService<BackgroundProcessViewModel>();
        DataContext = viewModel;
        Closed += (_, _) => viewModel.Dispose();
    }
}
