/*
 * Code-behind that just builds the XAML-defined control in its constructor.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class ForceReplaceModalView : UserControl
{
    public ForceReplaceModalView()
    {
        InitializeComponent();
    }
}
