// Stand-in for Hardcodet's BalloonIcon (package not served): the symbol shown in a balloon tip.
namespace Hardcodet.Wpf.TaskbarNotification;

public enum BalloonIcon
{
    None,
    Info,
    Warning,
    Error,
}
