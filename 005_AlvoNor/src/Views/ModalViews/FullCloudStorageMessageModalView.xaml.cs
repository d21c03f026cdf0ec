/*
 * Loads the XAML layout; the code-behind holds no other behavior.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class FullCloudStorageMessageModalView : UserControl
{
    public FullCloudStorageMessageModalView()
    {
        InitializeComponent();
    }
}
