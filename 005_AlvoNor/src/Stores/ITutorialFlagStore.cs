/*
 * Three tutorial flags with a change event; Reset is a default interface member, so it is
 * reachable only through an ITutorialFlagStore reference, and it clears all three flags through
 * their setters.
 */
using System;

namespace AlvoNor.Stores;
interface ITutorialFlagStore
{
    public event Action<string> OnPropertyChanged;
    public bool LockTutorialOpen { get; set; }
    public bool ToggleBackupTutorialOpen { get; set; }
    public bool UploadFileTutorialOpen { get; set; }
    public void Reset() { 
        LockTutorialOpen = false;
        ToggleBackupTutorialOpen = false;
        UploadFileTutorialOpen = false;
    }
}
