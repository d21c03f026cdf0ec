using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews
{
    /// <summary>
    /// Interaction logic for TamperedFilesModal.xaml
    /// </summary>
    public partial class TamperedFilesModal : UserControl
    {
        /// <summary>
        /// Builds the tampered files view; all content lives in the XAML.
        /// </summary>
        public TamperedFilesModal()
        {
            InitializeComponent();
        }
    }
}
