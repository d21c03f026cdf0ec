/*
 * Shows notifications as balloon tips on the tray icon it is given: Success uses no icon and Error
 * uses the error icon, with the title and message passed through unchanged.
 */
using Hardcodet.Wpf.TaskbarNotification;
using BrariZo.Services;

namespace AlvoNor.Services
{
    class WindowsNotificationService : IWindowsNotificationService
    {
        private readonly TaskbarIcon _notifyIcon;

        public WindowsNotificationService(TaskbarIcon notifyIcon)
        {
            _notifyIcon = notifyIcon;
        }
        public void Success(string title, string message)
        {
            _notifyIcon.ShowBalloonTip(title, message, BalloonIcon.None);
        }

        public void Error(string title, string message)
        {
            _notifyIcon.ShowBalloonTip(title, message, BalloonIcon.Error);
        }
    }
}
