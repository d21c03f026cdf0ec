// Stand-in for NetSparkleUpdater's ICheckingForUpdates (package not served): shown while the appcast is read.
namespace NetSparkleUpdater.Interfaces;

public interface ICheckingForUpdates
{
    void Show();

    void Close();
}
