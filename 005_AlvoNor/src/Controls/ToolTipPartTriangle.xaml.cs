/*
 * WPF user control code-behind whose constructor only loads the content declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlvoNor.Controls
{
    /// <summary>
    /// Interaction logic for ToolTipPartTriangle.xaml
    /// </summary>
    public partial class ToolTipPartTriangle : UserControl
    {
        public ToolTipPartTriangle()
        {
            InitializeComponent();
        }
    }
}
