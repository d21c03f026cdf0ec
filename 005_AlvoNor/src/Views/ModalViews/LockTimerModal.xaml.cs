using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class LockTimerModal : UserControl
{
    public LockTimerModal()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Click handler of the modal's button and close button; only hides the modal and changes no
    /// other state.
    /// </summary>
    private void CloseModal(object sender, System.Windows.RoutedEventArgs e)
    {
        lockTimerModal.IsOpen = false;
    }
}
