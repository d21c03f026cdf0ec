namespace BrariZo.Models
{
    /// <summary>
    /// The encrypted index of the secure folder (manifest.archive).
    /// </summary>
    public class SecureFolderManifest
    {
        public List<SecureFolderItem> Items { get; set; } = new();
        public string? RemoteId { get; set; }
        public DateTime Modifed { get; set; }
    }
}
