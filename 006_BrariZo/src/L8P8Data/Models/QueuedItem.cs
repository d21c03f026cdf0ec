namespace L8P8Data.Models;

/// <summary>
/// A row of the import queue. Id is the row's own key (and, for a file, the Id of the
/// SecureFolderItem it becomes); TransactionId groups the rows queued by one import.
/// </summary>
public abstract class QueuedItem
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public Guid? ParentId { get; set; }
    public Guid TransactionId { get; set; }
}
