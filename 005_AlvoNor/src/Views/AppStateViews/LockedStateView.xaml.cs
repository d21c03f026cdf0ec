/*
 * Drives the looping media for the locked state. A startup clip plays once when it loads and is
 * hidden when it ends. A loop clip starts three seconds in and restarts whenever it ends. Errors
 * while restarting or hiding are swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AlvoNor.Views.AppStateViews
{
    /// <summary>
    /// Interaction logic for LockedStateView.xaml
    /// </summary>
    public partial class LockedStateView : UserControl
    {
        public LockedStateView()
        {
            InitializeComponent();
        }

        private void startupMediaLoop_MediaEnded(object sender, RoutedEventArgs e)
        {
            MediaElement m = sender as MediaElement;

            try
            {
                m.Stop();
                // Later passes rewind to zero, so only the first pass from Loaded skips the clip's
                // opening three seconds.
                m.Position = new TimeSpan(0, 0, 0);
                m.Play();
            }
            catch (Exception)
            {
                // silent for now
            }
        }

        private void startupMediaLoop_Loaded(object sender, RoutedEventArgs e)
        {
            MediaElement m = sender as MediaElement;
            m.Position = new TimeSpan(0, 0, 3);
            m.Play();
        }

        private void startupMedia_MediaEnded(object sender, RoutedEventArgs e)
        {
            MediaElement m = sender as MediaElement;

            try
            {
                // Hidden keeps the element's layout space, unlike Collapsed.
                m.Visibility = Visibility.Hidden;
            }
            catch (Exception)
            {
                // silent for now
            }
        }

        private void startupMedia_Loaded(object sender, RoutedEventArgs e)
        {
            MediaElement m = sender as MediaElement;
            m.Play();
        }
    }
}
