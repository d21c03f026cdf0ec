/*
 * Code-behind for a user control with no behaviour beyond loading its markup in the constructor.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews
{
    /// <summary>
    /// Interaction logic for SignInToCloudModalView.xaml
    /// </summary>
    public partial class SignInToCloudModalView : UserControl
    {
        public SignInToCloudModalView()
        {
            InitializeComponent();
        }
    }
}
