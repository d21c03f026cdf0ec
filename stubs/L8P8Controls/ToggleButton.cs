// Stand-in for the maker's L8P8Controls.ToggleButton (WPF controls assembly not to be had): the WPF toggle button
// drawn as an on/off switch.
using System.Windows;

namespace L8P8Controls
{
    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        static ToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleButton), new FrameworkPropertyMetadata(typeof(ToggleButton)));
        }
    }
}
