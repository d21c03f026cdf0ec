using System.Windows.Controls;

namespace AlvoNor.Views.ModalViews;

public partial class CancelProcessesModalView : UserControl
{
    /// <summary>
    /// InitializeComponent must run before cancelUploadModal is touched; until then it is null.
    /// </summary>
    public CancelProcessesModalView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The close button answers as "Continue uploading" does: the two-way IsOpen sets Tag back to
    /// false.
    /// </summary>
    private void CloseModal(object sender, System.Windows.RoutedEventArgs e)
    {
        cancelUploadModal.IsOpen = false;
    }
}
