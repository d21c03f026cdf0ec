using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlvoNor.Views
{
    /// <summary>
    /// Interaction logic for SearchResultTableView.xaml
    /// </summary>
    public partial class SearchResultTableView : UserControl
    {
        public SearchResultTableView()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Marking the right-click handled stops it from reaching the elements underneath.
        /// </summary>
        private void PreventPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Auto-scrolls during a drag, moving 10 units each time DragOver fires while the pointer
        /// is near an edge.
        /// </summary>
        private void ScrollViewer_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Get the position of the mouse relative to the ScrollViewer
            Point position = e.GetPosition(scrollContainer);

            // Define a scroll speed
            double scrollSpeed = 10;

            // Get the height of the ScrollViewer
            double scrollViewerHeight = scrollContainer.ActualHeight;

            // Define the top and bottom areas of the ScrollViewer where scrolling should occur
            double scrollTopArea = 40; // Adjust this value as needed
            // The bottom zone is 20 high and the top zone 40; with a height of 300, scrolling
            // happens below Y 40 and above Y 280.
            double scrollBottomArea = scrollViewerHeight - 20; // Adjust this value as needed

            // Check if the mouse is within the top area of the ScrollViewer
            if (position.Y < scrollTopArea)
            {
                // Scroll up
                scrollContainer.ScrollToVerticalOffset(scrollContainer.VerticalOffset - scrollSpeed);
            }
            // Check if the mouse is within the bottom area of the ScrollViewer
            else if (position.Y > scrollBottomArea)
            {
                // Scroll down
                scrollContainer.ScrollToVerticalOffset(scrollContainer.VerticalOffset + scrollSpeed);
            }
        
        }

    }
}
