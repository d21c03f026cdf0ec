/*
 * Code-behind that only loads its XAML layout; nothing else happens.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class FailedUploadFilesModal : UserControl
{
    public FailedUploadFilesModal()
    {
        InitializeComponent();
    }
}
