// Stand-in for the maker's L8P8Controls.ModalWithTitle (WPF controls assembly not to be had): a Modal with a Title
// shown above its content.
using System.Windows;

namespace L8P8Controls
{
    public class ModalWithTitle : Modal
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(ModalWithTitle), new FrameworkPropertyMetadata(string.Empty));

        static ModalWithTitle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModalWithTitle), new FrameworkPropertyMetadata(typeof(ModalWithTitle)));
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }
}
