/*
 * Code-behind whose constructor just builds the control from its XAML.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class DeleteItemsModalView : UserControl
{
    public DeleteItemsModalView()
    {
        InitializeComponent();
    }
}
