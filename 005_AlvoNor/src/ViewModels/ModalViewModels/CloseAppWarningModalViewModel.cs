using System.Windows;
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Stores;
using BrariZo.Services;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Warns that closing now stops running work (Message says which). Closing anyway stops the file
/// watchers and cancels the uploads and backups, then shuts the app down, which runs the close
/// check again.
/// </summary>
class CloseAppWarningModalViewModel : ModalViewModelBase
{
    private readonly IFileWatcherStore _fileWatcherStore;
    private readonly ISecureFolderStore _secureFolderStore;
    private string _message = "";
    private ICommand _closeApp;

    public CloseAppWarningModalViewModel(IModalStack modalStack, IFileWatcherStore fileWatcherStore,
        ISecureFolderStore secureFolderStore) : base(modalStack)
    {
        _fileWatcherStore = fileWatcherStore;
        _secureFolderStore = secureFolderStore;
    }

    public string Message
    {
        get => _message;
        set
        {
            _message = value;
            OnPropertyChanged(nameof(Message));
        }
    }

    public ICommand CloseApp => _closeApp ??= new RelayCommand(parameter =>
    {
        CloseModal.Execute(parameter);
        _fileWatcherStore.StopAll();
        _secureFolderStore.CancelAllTasks();
        Application.Current.Shutdown();
    });
}
