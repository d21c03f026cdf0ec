namespace L8P8Data.Models;

public class QueuedFile : QueuedItem
{
    /// <summary>Path of the source file on disk.</summary>
    public string FullName { get; set; }

    /// <summary>Byte length of the source file when it was queued.</summary>
    public long Length { get; set; }

    public bool UploadStarted { get; set; }
    public bool IsEncryptedAndCompressed { get; set; }

    /// <summary>
    /// Name of the archive in the store; the same as SecureFolderItem.GetFileName() for this Id.
    /// </summary>
    public string GetArchivedFileName() => $"{Id}.archive";
}
