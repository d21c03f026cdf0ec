/*
 * Only loads its XAML layout; the class carries no extra logic.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class ForceLogoutModal : UserControl
{
    public ForceLogoutModal()
    {
        InitializeComponent();
    }
}
