/*
 * Holds three open/closed tutorial flags, seeded from a saved setting, and raises
 * OnPropertyChanged with the property's name whenever one is set.
 */
using System;

namespace AlvoNor.Stores;

internal class TutorialFlagStore : ITutorialFlagStore
{
    private bool _lockTutorialOpen;
    private bool _toggleBackupTutorialOpen;
    private bool _uploadFileTutorialOpen;
    
    public TutorialFlagStore()
    {
        Reset();
    }

    public event Action<string>? OnPropertyChanged;
    public bool LockTutorialOpen
    {
        get => _lockTutorialOpen;
        set
        {
            _lockTutorialOpen = value;
            // Raised on every assignment, even when the value is unchanged.
            OnPropertyChanged?.Invoke(nameof(LockTutorialOpen));
        }
    }
    
    public bool ToggleBackupTutorialOpen
    {
        get => _toggleBackupTutorialOpen;
        set
        {
            _toggleBackupTutorialOpen = value;
            OnPropertyChanged?.Invoke(nameof(ToggleBackupTutorialOpen));
        }
    }

    public bool UploadFileTutorialOpen
    {
        get => _uploadFileTutorialOpen;
        set
        {
            _uploadFileTutorialOpen = value;
            OnPropertyChanged?.Invoke(nameof(UploadFileTutorialOpen));
        }
    }

    /// <summary>
    /// Writes the fields directly, so no change event fires. Clearing and saving TutorialsEnabled
    /// means a later Reset or new instance sets all three flags to false until the setting is
    /// turned on again.
    /// </summary>
    public void Reset()
    {
        _lockTutorialOpen = Properties.Settings.Default.TutorialsEnabled;
        _toggleBackupTutorialOpen = Properties.Settings.Default.TutorialsEnabled;
        _uploadFileTutorialOpen = Properties.Settings.Default.TutorialsEnabled;
        Properties.Settings.Default.TutorialsEnabled = false;
        Properties.Settings.Default.Save();
    }
}
