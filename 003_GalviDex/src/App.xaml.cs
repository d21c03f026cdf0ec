using BrariZo.Utils;
using GalviDex.Commands;
using GalviDex.Extensions;
using GalviDex.IO;
using GalviDex.Updater;
using GalviDex.Utils;
using GalviDex.ViewModels;
using GalviDex.Views;
using Hardcodet.Wpf.TaskbarNotification;
using NetSparkleUpdater;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace GalviDex;

/// <summary>
/// The agent: a tray icon, the named-pipe server for the browser host and the updater. It has no
/// window at start; the dashboard comes up on a tray click or the host's ActivateWindowEvent, and
/// closing it only hides it.
/// </summary>
public partial class App : Application
{
    #region Constants

    /// <summary>
    /// The environment variable with the updater's appcast URL; without it no update check runs.
    /// </summary>
    internal const string APPCAST_URL_VARIABLE = "GALVIDEX_APPCAST_URL";

    #endregion

    #region Members

    /// <summary>
    /// What the host has told the agent, shown by the dashboard. The pipe server sets it from its
    /// background thread; WPF bindings take property changes from any thread.
    /// </summary>
    private static readonly DashboardViewModel _status = new();

    private static DashboardWindow? _dashboard;

    private TaskbarIcon? _taskbarIcon;

    private SparkleUpdater? _sparkle;

    #endregion

    #region Methods

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Not awaited: the server loops until StopServer.
        NamedPipeServer.StartServerAsync();

        var icon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath!)!;
        _taskbarIcon = new TaskbarIcon
        {
            Icon = icon,
            ToolTipText = "GalviDex",
            LeftClickCommand = new ShowCommand(),
        };

        var appcastUrl = Environment.GetEnvironmentVariable(APPCAST_URL_VARIABLE);
        _sparkle = new SparkleUpdater(appcastUrl, new UpdaterUIFactory(icon.ToImageSource()!));
        if (!string.IsNullOrEmpty(appcastUrl))
        {
            _sparkle.CheckForUpdatesAtUserRequest();
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        NamedPipeServer.StopServer();
        _sparkle?.Dispose();
        _taskbarIcon?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Shows the dashboard and brings it to the front; runs on the UI thread. Where Windows refuses
    /// the focus to a background process, the taskbar button flashes until the user comes to it.
    /// </summary>
    public static void ActivateDashboard()
    {
        _dashboard ??= new DashboardWindow(_status);
        _dashboard.Show();
        if (_dashboard.WindowState == WindowState.Minimized)
        {
            _dashboard.WindowState = WindowState.Normal;
        }

        if (!_dashboard.Activate())
        {
            FlashWindow(_dashboard, FlashWindowFlag.FLASHW_ALL | FlashWindowFlag.FLASHW_TIMERNOFG);
        }
    }

    public static void LogException(Exception exception, string source)
    {
        Logger.LogException(exception, source);
    }

    public static void SetConnectedBrowser(string browser)
    {
        _status.Browser = browser;
    }

    public static void SetLocalNetworkConnected(bool connected)
    {
        _status.LocalNetworkConnected = connected;
    }

    private static void FlashWindow(Window window, FlashWindowFlag flags)
    {
        var info = new FLASHWINFO
        {
            cbSize = (uint)Marshal.SizeOf<FLASHWINFO>(),
            hwnd = new WindowInteropHelper(window).Handle,
            dwFlags = (uint)flags,
            uCount = uint.MaxValue,
            dwTimeout = 0,
        };
        FlashWindowEx(ref info);
    }

    #endregion

    #region Native

    [StructLayout(LayoutKind.Sequential)]
    private struct FLASHWINFO
    {
        public uint cbSize;
        public IntPtr hwnd;
        public uint dwFlags;
        public uint uCount;
        public uint dwTimeout;
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool FlashWindowEx(ref FLASHWINFO pwfi);

    #endregion
}
