using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews
{
    /// <summary>
    /// Interaction logic for ReplaceItemModal.xaml
    /// </summary>
    public partial class ReplaceItemModal : UserControl
    {
        /// <summary>
        /// Builds the replace item view; all content lives in the XAML.
        /// </summary>
        public ReplaceItemModal()
        {
            InitializeComponent();
        }
    }
}
