// Stand-in for NetSparkleUpdater's IDownloadProgress (package not served): shows how far the download is.
namespace NetSparkleUpdater.Interfaces;

public interface IDownloadProgress
{
    void Show();

    void Close();

    /// <summary>
    /// totalBytes is 0 when the size is not known.
    /// </summary>
    void OnDownloadProgressChanged(long bytesReceived, long totalBytes);
}
