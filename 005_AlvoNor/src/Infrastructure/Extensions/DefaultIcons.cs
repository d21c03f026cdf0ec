using System.Drawing;

namespace AlvoNor.Infrastructure.Extensions;

/// <summary>
/// Icons for items that have no file to take an associated icon from.
/// </summary>
public static class DefaultIcons
{
    private static Bitmap _folderSmall;

    /// <summary>
    /// The system's small folder icon, read once and shared.
    /// </summary>
    public static Bitmap FolderSmall =>
        _folderSmall ??= SystemIcons.GetStockIcon(StockIconId.Folder, StockIconOptions.SmallIcon).ToBitmap();
}
