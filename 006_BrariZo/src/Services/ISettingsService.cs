/*
 * Gets and sets UserSettings, and exposes a settings file name, a temp path and temp-file
 * creation.
 */
using AlvoNor.Models;

namespace BrariZo.Services;

public interface ISettingsService
{
    UserSettings GetUserSettings();
    void SetUserSettings(UserSettings userSettings);
    string GetSettingsFileName();
    string GetSettingsTempPath();
    void CreateSettingsTempFile(UserSettings userSettings);
}
