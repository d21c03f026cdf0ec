/*
 * Turns the user's choice of update into the updater's answer. The constructor fills the header,
 * the list and the install label, and each of the three buttons goes through Respond.
 */
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;

namespace GalviDex.Updater;

/// <summary>
/// Offers the newer versions, newest first, with their notes. A button answers the updater once and
/// closes the window.
/// </summary>
public partial class UpdateAvailableWindow : Window, IUpdateAvailable
{
    public event EventHandler<UpdateAvailableResult>? UserResponded;

    public UpdateAvailableWindow(List<AppCastItem> updates, bool isUpdateAlreadyDownloaded)
    {
        InitializeComponent();
        // updates[0] is read without a check, so the list must hold at least one item; its first
        // item names the version in the header.
        HeaderText.Text = $"GalviDex {updates[0].Version} is available.";
        UpdatesList.ItemsSource = updates;
        InstallButton.Content = isUpdateAlreadyDownloaded ? "Install" : "Download and install";
    }

    private void Respond(UpdateAvailableResult result)
    {
        Close();
        // Close runs before the event, so a handler sees the window already closed.
        UserResponded?.Invoke(this, result);
    }

    private void SkipClick(object sender, RoutedEventArgs e) => Respond(UpdateAvailableResult.SkipUpdate);

    private void RemindMeLaterClick(object sender, RoutedEventArgs e) => Respond(UpdateAvailableResult.RemindMeLater);

    private void InstallClick(object sender, RoutedEventArgs e) => Respond(UpdateAvailableResult.InstallUpdate);
}
