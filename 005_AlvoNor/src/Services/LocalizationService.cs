/*
 * Looks up translated strings by key in the app's resources and lists the six supported language
 * codes; SetLanguage only stores the value.
 */
using BrariZo.Services;

namespace AlvoNor.Services
{
    class LocalizationService : ILocalizationService
    {
        private string _language;
        public string GetTranslation(string key)
        {
            return Properties.Resources.ResourceManager.GetString(key);
        }
        public void SetLanguage(string language)
        {
            _language = language;
        }
        public string[] GetSupportedLanguages()
        {
            return new[] { "en", "ru", "de", "es", "fr", "pt" };
        }
    }
}
