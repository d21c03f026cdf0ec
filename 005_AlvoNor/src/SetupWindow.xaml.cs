/*
 * Code-behind for the setup window. It starts the updater when the window is built and opens the
 * system menu from the title icon. On closing it shuts the whole app down unless
 * App.ClosingFromCode is set.
 */
using System.ComponentModel;
using System.Windows;
using AlvoNor.Helpers;
using AlvoNor.Interfaces;

namespace AlvoNor;

#region SetupWindow
public partial class SetupWindow : Window, IL8P8Window
{
    public SetupWindow()
    {
        InitializeComponent();
        this.InitializeUpdater();
    }

    private void TitleIconClick(object sender, RoutedEventArgs e)
    {
        // The menu opens 12 pixels in from the window's top-left corner.
        System.Windows.Point locationFromScreen = new System.Windows.Point(this.Left + 12, this.Top + 12);
        SystemCommands.ShowSystemMenu(this, locationFromScreen);
    }

    private void _SetupWindow_Closing(object sender, CancelEventArgs e)
    {
        if (!App.ClosingFromCode)
        {
            Application.Current?.Shutdown();
        }

        // This is cleared in both cases, so App stops pointing at a window that is closing.
        App.CurrentWindow = null;
    }
}
#endregion
