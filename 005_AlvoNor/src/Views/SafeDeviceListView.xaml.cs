using System.Windows.Controls;

namespace AlvoNor.Views
{
    /// <summary>
    /// Interaction logic for SafeDeviceListView.xaml
    /// </summary>
    public partial class SafeDeviceListView : UserControl
    {
        /// <summary>
        /// Code-behind only builds the XAML; behaviour lives in the bound view model.
        /// </summary>
        public SafeDeviceListView()
        {
            InitializeComponent();
        }
    }
}
