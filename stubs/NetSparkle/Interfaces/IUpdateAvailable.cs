// Stand-in for NetSparkleUpdater's IUpdateAvailable (package not served): offers the newer versions to the user.
using NetSparkleUpdater.Enums;

namespace NetSparkleUpdater.Interfaces;

public interface IUpdateAvailable
{
    void Show();

    /// <summary>
    /// Raised once with the user's answer; the window closes itself. Closing it without an answer
    /// raises nothing, which the updater takes as "remind me later".
    /// </summary>
    event EventHandler<UpdateAvailableResult>? UserResponded;
}
