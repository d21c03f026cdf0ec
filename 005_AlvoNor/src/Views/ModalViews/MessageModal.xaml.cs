/*
 * Loads its XAML layout; the single click handler closes the modal by setting the named element's
 * IsOpen to false.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class MessageModal : UserControl
{
    public MessageModal()
    {
        InitializeComponent();
    }

    private void CloseMessageModal(object sender, System.Windows.RoutedEventArgs e)
    {
        messageModal.IsOpen = false;
    }
}
