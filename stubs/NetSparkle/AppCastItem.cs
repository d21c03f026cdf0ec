// Stand-in for NetSparkleUpdater's AppCastItem (package not served): one <item> of a Sparkle appcast.
namespace NetSparkleUpdater;

public class AppCastItem
{
    public string Title { get; set; } = "";

    /// <summary>
    /// The release notes, as plain text.
    /// </summary>
    public string Description { get; set; } = "";

    /// <summary>
    /// The enclosure's sparkle:version, e.g. "1.2.0".
    /// </summary>
    public string Version { get; set; } = "";

    public string DownloadLink { get; set; } = "";

    /// <summary>
    /// The enclosure's length in bytes; 0 when the appcast doesn't give it.
    /// </summary>
    public long DownloadSize { get; set; }
}
