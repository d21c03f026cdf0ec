/*
 * Code-behind only loading its XAML layout through InitializeComponent in the constructor.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class EnableSafeSyncModalView : UserControl
{
    public EnableSafeSyncModalView()
    {
        InitializeComponent();
    }
}
