/*
 * Code-behind that only loads this button's XAML layout.
 */
using System.Windows.Controls;

namespace AlvoNor.Views;

public partial class UserProfileButtonView : UserControl
{
    public UserProfileButtonView()
    {
        InitializeComponent();
    }
}
