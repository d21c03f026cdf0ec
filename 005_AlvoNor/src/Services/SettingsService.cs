/*
 * Moves the security part of the user settings between the app's persisted Settings and a
 * UserSettings object, and can write that object as JSON to a temp file. GetUserSettings reads the
 * three silent flags; SetUserSettings writes them back and saves.
 */
using AlvoNor.Models;
using BrariZo.Services;
using System;
using System.IO;
using System.Text.Json;

namespace AlvoNor.Services
{
    class SettingsService : ISettingsService
    {
        public void CreateSettingsTempFile(UserSettings userSettings)
        {
            var serializedSettings = JsonSerializer.Serialize(userSettings);
            File.WriteAllText(GetSettingsTempPath(), serializedSettings);
        }
        public string GetSettingsFileName()
        {
            return "user_settings.json";
        }
        public string GetSettingsTempPath()
        {
            // A new GUID on each call makes the path differ from call to call, for example
            // <temp>/<guid>user_settings.json with no separator; two calls give two different
            // files.
            var guidPrefix = Guid.NewGuid().ToString();
            return Path.Combine(Path.GetTempPath(), guidPrefix + GetSettingsFileName());
        }
        public UserSettings GetUserSettings()
        {
            var userSettings = new UserSettings
            {
                SecuritySettings = new SecuritySettings
                {
                    NeedToExport = Properties.Settings.Default.DownloadFileSilent,
                    OpenFile = Properties.Settings.Default.OpenFileSilent,
                    SaveChanges = Properties.Settings.Default.SaveChangesSilent
                }
            };
            return userSettings;
        }
        public void SetUserSettings(UserSettings userSettings)
        {
            // A null object or missing SecuritySettings leaves the stored settings untouched and
            // skips Save.
            if (userSettings == null || userSettings.SecuritySettings == null)
                return;

            Properties.Settings.Default.DownloadFileSilent = userSettings.SecuritySettings.NeedToExport;
            Properties.Settings.Default.OpenFileSilent = userSettings.SecuritySettings.OpenFile;
            Properties.Settings.Default.SaveChangesSilent = userSettings.SecuritySettings.SaveChanges;
            Properties.Settings.Default.Save();
        }
    }
}
