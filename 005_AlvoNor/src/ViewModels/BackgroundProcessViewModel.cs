/*
 * Mirrors the background process store into Items by adding and removing models as the store
 * raises events. It also exposes hidden settings and a command that asks the backup service to
 * delete all backups. Dispose detaches the two store handlers.
 */
using Domain.Models;
using AlvoNor.Commands;
using BrariZo.Services;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace AlvoNor.ViewModels;

internal class BackgroundProcessViewModel : ViewModelBase
{
    private readonly IBackgroundProcessStore _backgroundProcessStore;
    private readonly IBackupService _backupService;

    /// <summary>
    /// Starts empty and is never loaded from the store's existing contents; it only grows from
    /// ProcessAdded events raised after construction.
    /// </summary>
    public ObservableCollection<BackgroundProcessModel> _backgroundProcesses = [];
    

    public BackgroundProcessViewModel(IBackgroundProcessStore backgroundProcessStore, IBackupService backupService)
    {
        _backgroundProcessStore = backgroundProcessStore;
        _backgroundProcessStore.ProcessRemoved += OnProcessRemoved;
        _backgroundProcessStore.ProcessAdded += OnProcessAdded;
        Settings = new HiddenSettingsViewModel();
        _backupService = backupService;
    }

    public HiddenSettingsViewModel Settings { get; set; }
    
    /// <summary>
    /// Assigning a new collection raises the change; the store handlers then modify whichever
    /// collection is current.
    /// </summary>
    public ObservableCollection<BackgroundProcessModel> Items { 
        get { return _backgroundProcesses; }
        set { 
            _backgroundProcesses = value; 
            OnPropertyChanged(nameof(Items));
        }
    }

    private ICommand _deleteAllBackups;
    public ICommand DeleteAllBackups
    {
        // Created on first access and cached; the command parameter is ignored.
        get { return _deleteAllBackups ??= new RelayCommand((obj) => OnDeleteAllBackups()); }
    }
    
    private void OnDeleteAllBackups()
    {
        _backupService.DeleteAllBackups();
    }

    /// <summary>
    /// ObservableCollection.Remove uses the model's equality; an item not present is ignored.
    /// </summary>
    private void OnProcessRemoved(BackgroundProcessModel item)
    {
        Items.Remove(item);
    }

    private void OnProcessAdded(BackgroundProcessModel item)
    {
        Items.Add(item);
    }

    public override void Dispose()
    {
        _backgroundProcessStore.ProcessRemoved -= OnProcessRemoved;
        _backgroundProcessStore.ProcessAdded -= OnProcessAdded;
    }
}
