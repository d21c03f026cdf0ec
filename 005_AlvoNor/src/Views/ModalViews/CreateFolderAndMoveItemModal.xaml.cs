/*
 * Code-behind with no logic beyond loading the XAML-defined control.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class CreateFolderAndMoveItemModal : UserControl
{
    public CreateFolderAndMoveItemModal()
    {
        InitializeComponent();
    }
}
