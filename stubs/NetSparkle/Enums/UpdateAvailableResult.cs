// Stand-in for NetSparkleUpdater's enums (package not served): the user's answer in the update-available window.
namespace NetSparkleUpdater.Enums;

public enum UpdateAvailableResult
{
    None,
    InstallUpdate,
    SkipUpdate,
    RemindMeLater,
}
