// Stand-in for Hardcodet's TaskbarIcon (package not served): an icon in the Windows notification area,
// built on WinForms' NotifyIcon, with the members 003 and 005 use. It needs Windows to show anything.
using System.Windows;
using System.Windows.Input;
using Forms = System.Windows.Forms;

namespace Hardcodet.Wpf.TaskbarNotification;

public class TaskbarIcon : FrameworkElement, IDisposable
{
    private const int BALLOON_TIMEOUT_MS = 5000;

    private readonly Forms.NotifyIcon _notifyIcon = new();

    public TaskbarIcon()
    {
        _notifyIcon.MouseClick += OnMouseClick;
    }

    /// <summary>
    /// The icon shown in the notification area; the tray icon is visible while one is set.
    /// </summary>
    public System.Drawing.Icon? Icon
    {
        get => _notifyIcon.Icon;
        set
        {
            _notifyIcon.Icon = value;
            _notifyIcon.Visible = value != null;
        }
    }

    public string ToolTipText
    {
        get => _notifyIcon.Text;
        set => _notifyIcon.Text = value;
    }

    /// <summary>
    /// Runs on a left click of the tray icon.
    /// </summary>
    public ICommand? LeftClickCommand { get; set; }

    public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
    {
        var icon = symbol switch
        {
            BalloonIcon.Info => Forms.ToolTipIcon.Info,
            BalloonIcon.Warning => Forms.ToolTipIcon.Warning,
            BalloonIcon.Error => Forms.ToolTipIcon.Error,
            _ => Forms.ToolTipIcon.None,
        };
        _notifyIcon.ShowBalloonTip(BALLOON_TIMEOUT_MS, title, message, icon);
    }

    private void OnMouseClick(object? sender, Forms.MouseEventArgs e)
    {
        if (e.Button == Forms.MouseButtons.Left && LeftClickCommand?.CanExecute(null) == true)
        {
            LeftClickCommand.Execute(null);
        }
    }

    /// <summary>
    /// Removes the icon from the notification area.
    /// </summary>
    public void Dispose()
    {
        _notifyIcon.Visible = false;
        _notifyIcon.Dispose();
    }
}
