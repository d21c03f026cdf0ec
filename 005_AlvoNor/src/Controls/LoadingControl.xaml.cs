using System.Windows;
using System.Windows.Controls;

namespace AlvoNor.Controls;

/// <summary>
/// Interaction logic for LoadingControl.xaml
/// </summary>
public partial class LoadingControl : UserControl
{
    /// <summary>
    /// InitializeComponent must run first in the constructor, or elements declared in the XAML are
    /// not yet created.
    /// </summary>
    public LoadingControl()
    {
        InitializeComponent();
    }
}
