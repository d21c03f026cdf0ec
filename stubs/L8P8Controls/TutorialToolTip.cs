// Stand-in for the maker's L8P8Controls.TutorialToolTip (WPF controls assembly not to be had): a tutorial hint with
// a Text, shown while IsOpen is true, whose close button raises CloseClick and runs CloseCommand (as Modal's does).
using System.Windows;

namespace L8P8Controls
{
    public class TutorialToolTip : Modal
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(TutorialToolTip), new FrameworkPropertyMetadata(string.Empty));

        static TutorialToolTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TutorialToolTip), new FrameworkPropertyMetadata(typeof(TutorialToolTip)));
            // Closed by default: a tutorial shows only while its flag says so. Modal's visibility
            // callback and two-way binding are kept by the override.
            IsOpenProperty.OverrideMetadata(typeof(TutorialToolTip), new FrameworkPropertyMetadata(false));
        }

        public TutorialToolTip()
        {
            Visibility = Visibility.Collapsed;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
