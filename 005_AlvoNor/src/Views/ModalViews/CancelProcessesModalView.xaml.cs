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
}
