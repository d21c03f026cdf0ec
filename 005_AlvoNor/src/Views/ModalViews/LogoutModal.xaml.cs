/*
 * Loads its XAML layout; its one click handler hides the modal by setting IsOpen to false.
 */
using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class LogoutModal : UserControl
{
    public LogoutModal()
    {
        InitializeComponent();
    }

    private void CloseLogoutModal(object sender, System.Windows.RoutedEventArgs e)
    {
        logoutModal.IsOpen = false;
    }
}
