/*
 * Loads the XAML-defined layout; the class adds no further behavior.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class DisableSafeSyncModalView : UserControl
{
    public DisableSafeSyncModalView()
    {
        InitializeComponent();
    }
}
