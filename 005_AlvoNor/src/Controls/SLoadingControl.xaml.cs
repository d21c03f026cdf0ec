using System.Windows;
using System.Windows.Controls;

namespace AlvoNor.Controls;

/// <summary>
/// Interaction logic for SLoadingControl.xaml
/// </summary>
public partial class SLoadingControl : UserControl
{
    /// <summary>
    /// InitializeComponent must run first in the constructor, or elements declared in the XAML are
    /// not yet created.
    /// </summary>
    public SLoadingControl()
    {
        InitializeComponent();
    }
}
