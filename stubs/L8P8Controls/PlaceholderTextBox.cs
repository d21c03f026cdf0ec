// Stand-in for the maker's L8P8Controls.PlaceholderTextBox (WPF controls assembly not to be had): a TextBox that
// shows its Placeholder text while it is empty.
using System.Windows;
using System.Windows.Controls;

namespace L8P8Controls
{
    public class PlaceholderTextBox : TextBox
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(
            nameof(Placeholder), typeof(string), typeof(PlaceholderTextBox), new FrameworkPropertyMetadata(string.Empty));

        static PlaceholderTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlaceholderTextBox), new FrameworkPropertyMetadata(typeof(PlaceholderTextBox)));
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }
    }
}
