/*
 * Code-behind for a user control that only loads its markup in the constructor, holding no other
 * logic.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews
{
    /// <summary>
    /// Interaction logic for ReplaceDeviceWarningModalView.xaml
    /// </summary>
    public partial class ReplaceDeviceWarningModalView : UserControl
    {
        public ReplaceDeviceWarningModalView()
        {
            InitializeComponent();
        }
    }
}
