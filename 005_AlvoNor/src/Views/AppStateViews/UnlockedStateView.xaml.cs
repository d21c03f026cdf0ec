using System.Windows.Controls;

namespace AlvoNor.Views.AppStateViews
{
    /// <summary>
    /// Interaction logic for UnlockedStateView.xaml
    /// </summary>
    public partial class UnlockedStateView : UserControl
    {
        /// <summary>
        /// Hosts the tutorials, notifications and backup and import progress lists declared in the
        /// XAML.
        /// </summary>
        public UnlockedStateView()
        {
            InitializeComponent();
        }
    }
}
