namespace BrariZo.Models
{
    /// <summary>
    /// One entry of the secure folder's manifest: a file archive or a folder.
    /// </summary>
    public class SecureFolderItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsFolder { get; set; }
        public Guid? RootFolderId { get; set; }
        public long Size { get; set; }
        public uint? CRC { get; set; }
        public string? RemoteId { get; set; }

        /// <summary>
        /// The archive's file name in the store; its stem is the item's Id.
        /// </summary>
        public string GetFileName() => $"{Id}.archive";
    }
}
