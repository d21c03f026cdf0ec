using NetSparkleUpdater.Interfaces;
using System.Windows;

namespace GalviDex.Updater;

/// <summary>
/// Shown while the updater reads the appcast; the updater closes it.
/// </summary>
public partial class CheckingForUpdatesWindow : Window, ICheckingForUpdates
{
    public CheckingForUpdatesWindow()
    {
        InitializeComponent();
    }
}
