/*
 * Code-behind for a WPF user control; the constructor only loads the content its XAML declares.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlvoNor.Controls
{
    /// <summary>
    /// Interaction logic for PendingAccessRequest.xaml
    /// </summary>
    public partial class PendingAccessRequest : UserControl
    {
        public PendingAccessRequest()
        {
            InitializeComponent();
        }
    }
}
