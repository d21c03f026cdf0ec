/*
 * Keeps three toggle buttons in step with saved user settings and writes a toggle's new state
 * back. The constructor loads the values, and while the view is loaded a SettingsSaving handler
 * reloads them after each save. A toggle saves its value, updates the backup through the secure
 * folder store, and replaces its previous success notification with a new one.
 */
using AlvoNor.Properties;
using AlvoNor.Stores;
using BrariZo.Factories;
using BrariZo.Models;
using BrariZo.Services;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;

namespace AlvoNor.Views
{
    public partial class SecuritySettingsView : UserControl
    {
        /// <summary>
        /// Remembers the last success notification so the next toggle removes it first, leaving at
        /// most one such message from this view.
        /// </summary>
        private NotificationModel? _lastNotification;

        public SecuritySettingsView()
        {
            InitializeComponent();
            InitializeSettings();

            Loaded += SecuritySettingsView_Loaded;
            Unloaded += SecuritySettingsView_Unloaded;
        }

        private void SecuritySettingsView_Loaded(object sender, RoutedEventArgs e)
        {
            // Saving in SettingToggled also raises this event, so each toggle reloads all three
            // values right after writing.
            Properties.Settings.Default.SettingsSaving += Default_SettingsSaving;
        }

        private void Default_SettingsSaving(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            InitializeSettings();
        }

        private void SecuritySettingsView_Unloaded(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.SettingsSaving -= Default_SettingsSaving;
        }

        private void InitializeSettings()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                SaveChangesSilent.IsChecked = Settings.Default.SaveChangesSilent;
                DownloadFileSilent.IsChecked = Settings.Default.DownloadFileSilent;
                OpenFileSilent.IsChecked = Settings.Default.OpenFileSilent;
            });
        }

        private void SettingToggled(object sender, RoutedEventArgs e)
        {
            var toggle = (System.Windows.Controls.Primitives.ToggleButton)sender;
            string name = toggle.Name;

            // The toggle's Name must match a setting name; a toggle named OpenFileSilent writes
            // Settings.Default["OpenFileSilent"].
            Settings.Default[name] = toggle.IsChecked;
            Settings.Default.Save();

            var notificationService = App.AppHost!.Services.GetRequiredService<INotificationService>();
            var secureFolderStore = App.AppHost!.Services.GetService<ISecureFolderStore>()!;
            var localizationFactory = App.AppHost!.Services.GetRequiredService<ILocalizationFactory>();

            secureFolderStore.UpdateSettingsInBackup();

            if (_lastNotification != null)
            {
                notificationService.RemoveNotification(_lastNotification);
            }

            var notification = notificationService.Success(localizationFactory.GetSettingsUpdatedSuccessMessage());

            _lastNotification = notification;
        }
    }
}
