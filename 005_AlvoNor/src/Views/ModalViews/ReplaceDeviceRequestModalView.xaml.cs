/*
 * Code-behind for a user control whose only logic is the constructor loading its markup.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews
{
    /// <summary>
    /// Interaction logic for ReplaceDeviceRequestModalView.xaml
    /// </summary>
    public partial class ReplaceDeviceRequestModalView : UserControl
    {
        public ReplaceDeviceRequestModalView()
        {
            InitializeComponent();
        }
    }
}
