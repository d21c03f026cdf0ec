/*
 * Code-behind for a folder view that takes a SecureFolderViewModel from the main navigation store
 * as its data context and forwards Explorer drops and new folder names to it. The create-folder
 * modal is run here: as a name is typed, FolderNameTextboxTextChanged validates it and enables the
 * create button only when it passes. Confirming trims the name, hands it to the view model, then
 * clears and closes the modal. Validation messages share one container, hidden again on opening,
 * confirming and a passing check.
 */
using Domain.Models;
using AlvoNor.Models;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using BrariZo.Factories;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;


namespace AlvoNor.Views
{
    /// <summary>
    /// Interaction logic for SecureFolderView.xaml
    /// </summary>
    public partial class SecureFolderView : UserControl
    {
        internal SecureFolderViewModel _viewModel;
        public SecureFolderView()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            // The cast throws if another view model is current; the data context is set before
            // base.OnInitialized runs.
            _viewModel = (SecureFolderViewModel)App.AppHost.Services.GetRequiredService<IMainNavigationStore>().CurrentViewModel;
            base.DataContext = _viewModel;
            base.OnInitialized(e);

        }

        private void UploadDropdown_Click(object sender, RoutedEventArgs e)
        {
            // Opening the upload dropdown also dismisses the upload tutorial step.
            _viewModel.SecureFolderTutorial.CloseUploadFileTutorial.Execute(null);
            UploadPopup.IsOpen = true;
        }

        /// <summary>
        /// Files and folders dropped from Explorer are imported into the open folder.
        /// </summary>
        private void SecureFolderView_Drop(object sender, DragEventArgs e)
        {
            // Drops carrying no file paths are ignored; items go to the folder current at the
            // moment of the drop.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] paths && paths.Length > 0)
            {
                _viewModel.ImportItems.Execute(new DropItemsEventArgs(paths, _viewModel.CurrentFolderId));
            }
        }

        private void CloseCreateFolder(object sender, RoutedEventArgs e)
        {
            // Clearing the text raises TextChanged, which disables the create button for the next
            // opening.
            folderNameTextbox.Text = string.Empty;
            createFolderModal.IsOpen = false;
        }

        private void OpenCreateFolder(object sender, RoutedEventArgs e)
        {
            // Hidden on open so a message from an earlier attempt is not shown.
            createFolderErrorMessageContainer.Visibility = Visibility.Hidden;
            createFolderModal.IsOpen = true;
        }

        private void ConfirmCreateFolderButtonClick(object sender, RoutedEventArgs e)
        {
            var folderName = folderNameTextbox.Text.Trim();
            createFolderErrorMessageContainer.Visibility = Visibility.Hidden;
            // No second validation here; the button is enabled only after ValidateFolderName has
            // passed.
            _viewModel.CreateFolder(folderName!);
            CloseCreateFolder(sender, e);
        }

        private bool ValidateFolderName(string folderName)
        {
            folderName = folderName.Trim();
            // Rejects any name containing a backslash, slash, ?, %, *, :, |, double quote, < or >,
            // and empty names, since + needs one character; "a:b" fails.
            Regex regex = new Regex(@"^[^\\/?%*:|""<>]+$");
            ILocalizationFactory localizationFactory = App.AppHost.Services.GetService<ILocalizationFactory>();
            if (!regex.IsMatch(folderName))
            {
                createFolderErrorText.Text = localizationFactory.GetInvalidFolderCharacterMessage();
                createFolderErrorMessageContainer.Visibility = Visibility.Visible;
                return false;
            }

            // Length is counted after trimming: 200 characters pass, 201 fail, and a name failing
            // both checks shows only the character message.
            if (folderName.Length > 200)
            {
                createFolderErrorText.Text = localizationFactory.GetFolderNameLimitMessage();
                createFolderErrorMessageContainer.Visibility = Visibility.Visible;
                return false;
            }

            // Duplicate check runs last, only for names that are well formed and short enough.
            if (_viewModel.CheckIfFolderWithNameExists(folderName))
            {
                createFolderErrorText.Text = localizationFactory.GetDuplicateFolderMessage();
                createFolderErrorMessageContainer.Visibility = Visibility.Visible;
                return false;
            }
            createFolderErrorMessageContainer.Visibility = Visibility.Hidden;
            return true;
        }

        private void FolderNameTextboxTextChanged(object sender, TextChangedEventArgs e)
        {

            // Skips TextChanged events raised before the button field is assigned.
            if (createFolderButton != null)
            {
                TextBox textBox = e.OriginalSource as TextBox;
                // Blank or whitespace-only text disables the button without showing any error
                // message.
                if (string.IsNullOrWhiteSpace(textBox.Text))
                {
                    createFolderButton.IsEnabled = false;
                    return;
                }
                if (!ValidateFolderName(textBox.Text))
                {
                    createFolderButton.IsEnabled = false;
                    return;
                }
                createFolderButton.IsEnabled = true;
            }
        }
    }
}
