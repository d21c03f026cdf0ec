/*
 * On initialization, focuses the name text box and pre-selects its text. It selects all of it when
 * Tag is true, or only the part before the extension otherwise.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews
{
    /// <summary>
    /// Interaction logic for RenameItemModal.xaml
    /// </summary>
    public partial class RenameItemModal : UserControl
    {
        public RenameItemModal()
        {
            InitializeComponent();
        }

        private void itemNameTextbox_Initialized(object sender, EventArgs e)
        {
            var tb = sender as TextBox;

            // Queuing to the thread pool, then invoking back on the UI dispatcher, defers focus
            // and selection until after Initialized returns.
            Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
            {
                tb.Focus();
                if (!(bool)tb.Tag)
                {
                    // For "report.final.pdf" this gives "report.final", so the first 12 characters
                    // are selected.
                    string itemName = Path.GetFileNameWithoutExtension(tb.Text);
                    tb.Select(0, itemName.Length);
                }
                else
                {
                    tb.Select(0, tb.Text.Length);
                }
            }));
        }
    }
}
