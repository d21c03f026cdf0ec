/*
 * Builds the control from XAML and defines no other members here.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class ExportAndReplaceFolderModal : UserControl
{
    public ExportAndReplaceFolderModal()
    {
        InitializeComponent();
    }
}
