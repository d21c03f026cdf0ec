/*
 * Groups general settings; the only one is a language setting created at construction.
 */
using AlvoNor.Commands;
using AlvoNor.Properties;
using System.Windows.Forms;

namespace AlvoNor.ViewModels;

internal class GeneralSettingsViewModel : ViewModelBase
{
    public LanguageSettingViewModel LanguageSetting { get; set; }

    public GeneralSettingsViewModel()
    {
        LanguageSetting = new LanguageSettingViewModel();
    }
}
