using L8P8Data.Models;

namespace L8P8Data.Repositories;

public class QueuedFileRepository : QueuedItemRepository<QueuedFile>, IQueuedFileRepository
{
    public QueuedFileRepository(L8P8DataContext context) : base(context)
    {
    }

    /// <summary>
    /// Each row gets a new Id; Length is the source file's size, which GenerateUploadQueue sums.
    /// </summary>
    public Task<QueuedFile> Add(string name, string fullName, Guid? parentId, Guid transactionId)
    {
        var queuedFile = new QueuedFile
        {
            Id = Guid.NewGuid(),
            Name = name,
            FullName = fullName,
            ParentId = parentId,
            TransactionId = transactionId,
            Length = new FileInfo(fullName).Length
        };
        return Add(queuedFile);
    }
}
