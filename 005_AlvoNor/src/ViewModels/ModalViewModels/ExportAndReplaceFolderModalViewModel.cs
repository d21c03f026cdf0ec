/*
 * Handles an export that found a folder of the same name at the target path. The caller sets
 * DuplicateFolder, ExportPath and Key. ReplaceFolder closes the modal, deletes the existing folder
 * on disk with all its contents, and awaits the store's ExportItem for the same item id, path and
 * key. A failure at either step is logged and reported as a download error.
 */
using System;
using System.Windows.Input;
using AlvoNor.Commands;
using AlvoNor.Stores;
using BrariZo.Factories;
using BrariZo.Models;
using BrariZo.Services;

namespace AlvoNor.ViewModels.ModalViewModels;

/// <summary>
/// Asks whether a folder that already exists at the export path is replaced; replacing deletes the
/// folder on disk and exports it again with the key the export was given.
/// </summary>
class ExportAndReplaceFolderModalViewModel : ModalViewModelBase
{
    private readonly ISecureFolderStore _secureFolderStore;
    private readonly INotificationService _notificationService;
    private readonly ILocalizationFactory _localizationFactory;
    private readonly ILogger _logger;
    private ICommand _replaceFolder;

    public ExportAndReplaceFolderModalViewModel(IModalStack modalStack, ISecureFolderStore secureFolderStore,
        INotificationService notificationService, ILocalizationFactory localizationFactory, ILogger logger) : base(modalStack)
    {
        _secureFolderStore = secureFolderStore;
        _notificationService = notificationService;
        _localizationFactory = localizationFactory;
        _logger = logger;
    }

    public SecureFolderItem DuplicateFolder { get; set; }
    public string ExportPath { get; set; }
    public byte[] Key { get; set; }

    public string Title => _localizationFactory.GetReplaceFolder();

    public ICommand ReplaceFolder => _replaceFolder ??= new RelayCommand(OnReplaceFolder);

    private async void OnReplaceFolder(object parameter)
    {
        CloseModal.Execute(parameter);
        try
        {
            // The recursive flag removes the folder with everything inside it. The target is
            // ExportPath joined with the item name: "Out" and "Docs" give "Out\Docs" on Windows.
            // If this throws, the export below is never attempted.
            Directory.Delete(Path.Combine(ExportPath, DuplicateFolder.Name), true);
            await _secureFolderStore.ExportItem(DuplicateFolder.Id, ExportPath, Key);
        }
        catch (Exception ex)
        {
            _logger.Log(ex);
            _notificationService.Error(_localizationFactory.GetDownloadFailedErrorMessage());
        }
    }
}
