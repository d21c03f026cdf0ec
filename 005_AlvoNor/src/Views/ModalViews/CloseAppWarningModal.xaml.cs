/*
 * Code-behind that only loads this control's XAML layout; no logic.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class CloseAppWarningModal : UserControl
{
    public CloseAppWarningModal()
    {
        InitializeComponent();
    }
}
