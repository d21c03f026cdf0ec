/*
 * Code-behind for a user control whose constructor loads its markup and which adds no other
 * behaviour.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews
{
    /// <summary>
    /// Interaction logic for RetrySignInToCloudModalView.xaml
    /// </summary>
    public partial class RetrySignInToCloudModalView : UserControl
    {
        public RetrySignInToCloudModalView()
        {
            InitializeComponent();
        }
    }
}
