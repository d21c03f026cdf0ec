// Stand-in for the maker's L8P8Controls.TutorialToolTip (WPF controls assembly not to be had): a tutorial hint with
// a Text, shown while IsOpen is true, whose close button raises CloseClick and runs CloseCommand.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace L8P8Controls
{
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(ButtonBase))]
    public class TutorialToolTip : Control
    {
        /// <summary>
        /// Closed by default: a tutorial shows only while its flag says so.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(TutorialToolTip),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(TutorialToolTip), new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(
            nameof(CloseCommand), typeof(ICommand), typeof(TutorialToolTip));

        public static readonly RoutedEvent CloseClickEvent = EventManager.RegisterRoutedEvent(
            nameof(CloseClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TutorialToolTip));

        private ButtonBase _closeButton;

        static TutorialToolTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TutorialToolTip), new FrameworkPropertyMetadata(typeof(TutorialToolTip)));
        }

        public TutorialToolTip()
        {
            Visibility = Visibility.Collapsed;
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand CloseCommand
        {
            get => (ICommand)GetValue(CloseCommandProperty);
            set => SetValue(CloseCommandProperty, value);
        }

        public event RoutedEventHandler CloseClick
        {
            add => AddHandler(CloseClickEvent, value);
            remove => RemoveHandler(CloseClickEvent, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_closeButton != null)
            {
                _closeButton.Click -= CloseButtonClick;
            }

            _closeButton = GetTemplateChild("PART_CloseButton") as ButtonBase;

            if (_closeButton != null)
            {
                _closeButton.Click += CloseButtonClick;
            }
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CloseClickEvent, this));

            if (CloseCommand?.CanExecute(null) == true)
            {
                CloseCommand.Execute(null);
            }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UIElement)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
