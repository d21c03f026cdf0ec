/*
 * Code-behind for a user control with no logic beyond loading its markup in the constructor.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.FragmentViews
{
    /// <summary>
    /// Interaction logic for ItemProcessingListView.xaml
    /// </summary>
    public partial class ItemProcessingListView : UserControl
    {
        public ItemProcessingListView()
        {
            InitializeComponent();
        }
    }
}
