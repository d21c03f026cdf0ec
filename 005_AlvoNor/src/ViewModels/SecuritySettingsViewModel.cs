/*
 * Lets the user choose a notifications-disabled timeout and saves it. The constructor matches the
 * minutes stored in application settings to one of the options and uses that option as both the
 * current and the last saved choice. Changing the selection sets SettingsChanged when its Name
 * differs from the last saved one. Saving writes the minutes back, passes the timeout to the phone
 * service, reports the result and makes the selection the new saved state.
 */
using AlvoNor.Commands;
using Domain.Models;
using BrariZo.Factories;
using BrariZo.Services;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace AlvoNor.ViewModels;
internal class SecuritySettingsViewModel : ViewModelBase
{
    private readonly IPhoneService _phoneService;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationFactory _localizationFactory;
    private NotificationsDisabledTimeoutModel _selectedNotificationsDisabledTimeoutLastState;
    private NotificationsDisabledTimeoutModel _selectedNotificationsDisabledTimeout;
    private bool _settingsChanged;
    private ICommand _saveNotificationSettings;

    public SecuritySettingsViewModel(IPhoneService phoneService, INotificationService notificationService, ILocalizationFactory localizationFactory)
    {
        _phoneService = phoneService;
        // Must be assigned before the options list is read on the next line, because the options
        // getter calls the localization factory.
        _localizationFactory = localizationFactory;
        _selectedNotificationsDisabledTimeoutLastState = NotificationsDisabledTimeoutOptions.Find((item) =>
        {
            // Compares the Minutes component of each option with the stored number, so both 0 and
            // 5 round-trip through the saved setting.
            return item.NotificationsDisabledTime.Minutes == Properties.Settings.Default.SelectedNotificationsDisabledTimeout;
        });
        _selectedNotificationsDisabledTimeout = _selectedNotificationsDisabledTimeoutLastState;
        _notificationService = notificationService;
    }
    public NotificationsDisabledTimeoutModel SelectedNotificationsDisabledTimeout
    {
        get
        {
            return _selectedNotificationsDisabledTimeout;
        }
        set
        {
            if (_selectedNotificationsDisabledTimeout == value)
            {
                return;
            }
            _selectedNotificationsDisabledTimeout = value;
            OnPropertyChanged("SelectedNotificationsDisabledTimeout");
            // Compared by Name rather than by object, because the options list builds new model
            // instances on every read; picking the saved option again clears the flag.
            SettingsChanged = _selectedNotificationsDisabledTimeoutLastState.Name != value.Name;
        }
    }
    public List<NotificationsDisabledTimeoutModel> NotificationsDisabledTimeoutOptions
    {
        get
        {
            // Built fresh on every read, holding a zero-minute option and a five-minute option.
            return new List<NotificationsDisabledTimeoutModel>()
            {
                new NotificationsDisabledTimeoutModel(){
                    NotificationsDisabledTime=TimeSpan.FromMinutes(0),
                    Name=_localizationFactory.GetNone()
                },
                new NotificationsDisabledTimeoutModel(){
                    NotificationsDisabledTime=TimeSpan.FromMinutes(5),
                    Name=_localizationFactory.GetMinutes(5)
                }
            };
        }
    }

    public bool SettingsChanged
    {
        get => _settingsChanged;
        set
        {
            _settingsChanged = value;
            OnPropertyChanged("SettingsChanged");
        }
    }
    public ICommand SaveNotificationSettings => _saveNotificationSettings ??= new RelayCommand(OnSaveNotificationSettings);

    private void OnSaveNotificationSettings(object obj)
    {
        // Stores only the Minutes component, which is what the constructor matches against when
        // loading.
        Properties.Settings.Default.SelectedNotificationsDisabledTimeout = SelectedNotificationsDisabledTimeout.NotificationsDisabledTime.Minutes;
        Properties.Settings.Default.Save();
        // A non-zero timeout such as 5 minutes (300 seconds) reports that authentication was
        // turned off; 0 reports that it was turned on.
        string notificationText = SelectedNotificationsDisabledTimeout.NotificationsDisabledTime.TotalSeconds > 0 ? "Authentication has been turned off" : "Authentication has been turned on";
        _phoneService.SetNotificationTimeout(SelectedNotificationsDisabledTimeout.NotificationsDisabledTime);
        _notificationService.Success(notificationText);
        SettingsChanged = false;
        // Becomes the baseline that later selections are compared against.
        _selectedNotificationsDisabledTimeoutLastState = SelectedNotificationsDisabledTimeout;
    }
}
