/*
 * Auto-scrolls navTableContainer by 10 units on each drag-over event while the pointer is near its
 * top or bottom edge.
 */
using System.Windows.Controls;

namespace AlvoNor.Views;

public partial class SidebarView : UserControl
{
    public SidebarView()
    {
        InitializeComponent();
    }

    private void ScrollViewer_PreviewDragOver(object sender, System.Windows.DragEventArgs e)
    {
        var scrollViewer = navTableContainer;
        var position = e.GetPosition(scrollViewer);
        double scrollThreshold = 40;
        // With ActualHeight 300 the bottom band starts at 280, so it is 20 tall against 40 at the
        // top.
        double bottomThreshold = scrollViewer.ActualHeight - 20;

        if (position.Y < scrollThreshold)
        {
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 10);
            return;
        }
        if (position.Y > bottomThreshold)
        {
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 10);
        }
    }
}
