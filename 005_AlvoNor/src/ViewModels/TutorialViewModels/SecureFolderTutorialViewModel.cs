/*
 * Exposes the tutorial store's upload-file flag for binding, and its command closes the hint by
 * clearing that flag. The store's change event is passed on as this view model's PropertyChanged,
 * so the view also follows changes made elsewhere.
 */
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Stores;

namespace AlvoNor.ViewModels.TutorialViewModels;

/// <summary>
/// The secure folder's one-run hint on uploading files, kept in the tutorial flag store.
/// </summary>
internal class SecureFolderTutorialViewModel : ViewModelBase
{
    private readonly ITutorialFlagStore _tutorialFlagStore;
    private ICommand? _closeUploadFileTutorial;

    public SecureFolderTutorialViewModel(ITutorialFlagStore tutorialFlagStore)
    {
        _tutorialFlagStore = tutorialFlagStore;
        // The store keeps this handler, and so this object, until Dispose unsubscribes it.
        _tutorialFlagStore.OnPropertyChanged += OnFlagChanged;
    }

    public bool UploadFileTutorialOpen => _tutorialFlagStore.UploadFileTutorialOpen;

    public ICommand CloseUploadFileTutorial =>
        _closeUploadFileTutorial ??= new RelayCommand(_ => _tutorialFlagStore.UploadFileTutorialOpen = false);

    private void OnFlagChanged(string name)
    {
        // Changes to other flags are ignored.
        if (name == nameof(ITutorialFlagStore.UploadFileTutorialOpen))
        {
            OnPropertyChanged(nameof(UploadFileTutorialOpen));
        }
    }

    public override void Dispose()
    {
        _tutorialFlagStore.OnPropertyChanged -= OnFlagChanged;
    }
}
