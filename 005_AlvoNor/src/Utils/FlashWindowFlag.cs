/*
 * Flag values for the Win32 FlashWindowEx call: FLASHW_ALL is CAPTION | TRAY (1 | 2 = 3), and
 * FLASHW_TIMERNOFG flashes until the window comes to the foreground.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.Serialization.Formatters;
using System.Windows;
using System.Windows.Controls;

namespace AlvoNor.Utils;
[Flags]
public enum FlashWindowFlag : uint
{
    FLASHW_STOP = 0,
    FLASHW_CAPTION = 0x00000001,
    FLASHW_TRAY = 0x00000002,
    FLASHW_ALL = 0x00000003,
    FLASHW_TIMER = 0x00000004,

    // ReSharper disable once IdentifierTypo
    FLASHW_TIMERNOFG = 0x0000000C
}
