/*
 * Code-behind for a user control whose single job is loading its markup when the constructor runs.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews
{
    /// <summary>
    /// Interaction logic for StorageLimitExceededMessageModalView.xaml
    /// </summary>
    public partial class StorageLimitExceededMessageModalView : UserControl
    {
        public StorageLimitExceededMessageModalView()
        {
            InitializeComponent();
        }
    }
}
