using System;

namespace GalviDex.Utils;

/// <summary>
/// Flag values match the Win32 FLASHWINFO dwFlags bits; TIMERNOFG (12) is 8 combined with TIMER
/// (4), and ALL (3) is CAPTION | TRAY.
/// </summary>
[Flags]
public enum FlashWindowFlag : UInt32
{
    /// <summary>
    /// Stop flashing. The system restores the window to its original state.
    /// </summary>
    FLASHW_STOP = 0,
    /// <summary>
    /// Flash the window caption.
    /// </summary>
    FLASHW_CAPTION = 1,
    /// <summary>
    /// Flash the taskbar button.
    /// </summary>
    FLASHW_TRAY = 2,
    /// <summary>
    /// Flash both the window caption and taskbar button. This is equivalent to setting the FLASHW_CAPTION | FLASHW_TRAY flags.
    /// </summary>
    FLASHW_ALL = 3,
    /// <summary>
    /// Flash continuously, until hwnd is signaled. 
    /// </summary>
    FLASHW_TIMER = 4,
    /// <summary>
    /// Flash continuously until the window comes to the foreground. 
    /// </summary>
    FLASHW_TIMERNOFG = 12,
}
