using NetSparkleUpdater.Interfaces;
using System.Windows;

namespace GalviDex.Updater;

/// <summary>
/// Shows how much of the update has been downloaded; the updater closes it when the download ends.
/// </summary>
public partial class AppDownloadProgressWindow : Window, IDownloadProgress
{
    public static readonly DependencyProperty BytesReceivedProperty =
        DependencyProperty.Register(nameof(BytesReceived), typeof(long), typeof(AppDownloadProgressWindow), new PropertyMetadata(0L));

    public static readonly DependencyProperty TotalBytesProperty =
        DependencyProperty.Register(nameof(TotalBytes), typeof(long), typeof(AppDownloadProgressWindow), new PropertyMetadata(0L));

    public AppDownloadProgressWindow()
    {
        InitializeComponent();
        DataContext = this;
    }

    public long BytesReceived
    {
        get => (long)GetValue(BytesReceivedProperty);
        set => SetValue(BytesReceivedProperty, value);
    }

    /// <summary>
    /// 0 while the size is not known; the bar then runs without a level.
    /// </summary>
    public long TotalBytes
    {
        get => (long)GetValue(TotalBytesProperty);
        set => SetValue(TotalBytesProperty, value);
    }

    public void OnDownloadProgressChanged(long bytesReceived, long totalBytes)
    {
        BytesReceived = bytesReceived;
        TotalBytes = totalBytes;
        DownloadProgressBar.IsIndeterminate = totalBytes == 0;
        DownloadProgressBar.Maximum = totalBytes;
        DownloadProgressBar.Value = bytesReceived;
    }
}
