namespace AlvoNor.Interfaces;

/// <summary>
/// Marks the app's own windows (MainWindow, SetupWindow); InitializeUpdater extends them.
/// </summary>
internal interface IL8P8Window
{
}
