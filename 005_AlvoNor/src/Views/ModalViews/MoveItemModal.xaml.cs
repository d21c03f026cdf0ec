/*
 * Code-behind whose constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class MoveItemModal : UserControl
{
    public MoveItemModal()
    {
        InitializeComponent();
    }
}
