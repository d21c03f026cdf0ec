/*
 * Looks up translated strings by key and switches among the supported languages.
 */
namespace BrariZo.Services
{
    public interface ILocalizationService
    {
        string GetTranslation(string key);
        void SetLanguage(string language);
        string[] GetSupportedLanguages();
    }
}
