/*
 * Offers a fixed list of six languages and starts on the one whose short code matches the saved
 * Language setting, falling back to the first entry. The first selection only records that
 * language; each later non-null selection calls App.ChangeLanguage with the chosen short code.
 */
using AlvoNor.Models;
using AlvoNor.Properties;
using System.Collections.Generic;
using System.Linq;

namespace AlvoNor.ViewModels;

internal class LanguageSettingViewModel : ViewModelBase
{
    /// <summary>
    /// Stays null until the constructor's dispatcher callback sets it, and the setter relies on
    /// that null to tell the initial selection from a user's change.
    /// </summary>
    private LanguageItem _selectedLanguage;

    public LanguageSettingViewModel()
    {
        Languages = new List<LanguageItem>
        {
            new()
            {
                Name = "English",
                ShortName = "en"
            },
            new()
            {
                Name = "Русский",
                ShortName = "ru"
            },
            new()
            {
                Name = "Española",
                ShortName = "es"
            },
            new()
            {
                Name = "Deutsch",
                ShortName = "de"
            },
            new()
            {
                Name = "Français",
                ShortName = "fr"
            },
            new()
            {
                Name = "Português",
                ShortName = "pt"
            }
        };

        // Dispatcher.Invoke runs the lookup on the application's dispatcher thread and blocks
        // until it finishes, so SelectedLanguage is already set when the constructor returns.
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            var currentLanguage = Settings.Default.Language;
            var language = Languages.FirstOrDefault(l => l.ShortName == currentLanguage);
            // A saved code that matches none of the six entries, such as "it", selects English.
            if (language == null)
            {
                language = Languages[0];
            }

            SelectedLanguage = language;
        });
    }

    public List<LanguageItem> Languages { get; set; }

    public LanguageItem SelectedLanguage
    {
        get => _selectedLanguage;
        set
        {
            // Null assignments are ignored, so once set the selection never returns to null.
            if (value != null)
            {
                var isFirstTime = _selectedLanguage == null;
                _selectedLanguage = value;
                OnPropertyChanged(nameof(SelectedLanguage));
                // The first assignment only mirrors the saved setting; later ones switch the app's
                // language.
                if (!isFirstTime && _selectedLanguage != null)
                {
                    App.ChangeLanguage(_selectedLanguage.ShortName);
                }
            }
        }
    }
}
