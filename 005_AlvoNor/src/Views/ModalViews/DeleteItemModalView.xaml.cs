/*
 * Only loads the XAML markup; all content comes from the layout.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class DeleteItemModalView : UserControl
{
    public DeleteItemModalView()
    {
        InitializeComponent();
    }
}
