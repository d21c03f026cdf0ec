/*
 * Loads its XAML layout in the constructor and adds no behavior.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class ConfirmMoveItemModal : UserControl
{
    public ConfirmMoveItemModal()
    {
        InitializeComponent();
    }
}
