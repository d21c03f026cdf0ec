/*
 * Edits four user settings. Each backing field is seeded from Settings.Default when the object is
 * created. Each setter updates the field, raises the change, writes the value back and saves at
 * once, so every edit is persisted immediately. The download path can also be chosen through a
 * folder browser command.
 */
using AlvoNor.Commands;
using AlvoNor.Properties;
using System.Windows.Forms;
using System.Windows.Input;

namespace AlvoNor.ViewModels;

internal class HiddenSettingsViewModel : ViewModelBase
{
    /// <summary>
    /// Read only once, at creation; later changes made directly to Settings.Default are not
    /// reflected by an existing instance.
    /// </summary>
    private short _inactivityTimeoutTime = Settings.Default.InactivityTimeoutTime;
    private short _activityTimeThreshold = Settings.Default.ActivityTimeThreshold;
    private string? _downloadPath = Settings.Default.DownloadPath;
    private bool _downloadPathFixed = Settings.Default.DownloadPathFixed;

    public short InactivityTimeoutTime
    {
        get => _inactivityTimeoutTime;
        set
        {
            // No equality check or validation: assigning the same value still raises a change and
            // saves the settings file.
            _inactivityTimeoutTime = value;
            OnPropertyChanged(nameof(InactivityTimeoutTime));
            Settings.Default.InactivityTimeoutTime = value;
            Settings.Default.Save();
        }
    }

    public short ActivityTimeThreshold
    {
        get => _activityTimeThreshold;
        set
        {
            _activityTimeThreshold = value;
            OnPropertyChanged(nameof(ActivityTimeThreshold));
            Settings.Default.ActivityTimeThreshold = value;
            Settings.Default.Save();
        }
    }

    public string? DownloadPath
    {
        get => _downloadPath;
        set
        {
            _downloadPath = value;
            OnPropertyChanged(nameof(DownloadPath));
            Settings.Default.DownloadPath = value;
            Settings.Default.Save();
        }
    }

    public bool DownloadPathFixed
    {
        get => _downloadPathFixed;
        set
        {
            _downloadPathFixed = value;
            OnPropertyChanged(nameof(DownloadPathFixed));
            Settings.Default.DownloadPathFixed = value;
            Settings.Default.Save();
        }
    }

    /// <summary>
    /// A cancelled dialog leaves the path untouched; OK goes through the DownloadPath setter, so
    /// the chosen folder is saved at once.
    /// </summary>
    private void OnDownloadPathChange(object? obj)
    {
        using FolderBrowserDialog dialog = new FolderBrowserDialog();
        DialogResult result = dialog.ShowDialog();

        if (result == DialogResult.OK)
        {
            DownloadPath = dialog.SelectedPath;
        }
    }
    
    private ICommand _changeDownloadPathCommand;
    public ICommand ChangeDownloadPathCommand
    {
        // Built lazily on first access and reused afterwards.
        get { return _changeDownloadPathCommand ??= new RelayCommand(OnDownloadPathChange); }
    }
}
