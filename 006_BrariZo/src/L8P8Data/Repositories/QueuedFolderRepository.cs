using L8P8Data.Models;

namespace L8P8Data.Repositories;

public class QueuedFolderRepository : QueuedItemRepository<QueuedFolder>, IQueuedFolderRepository
{
    public QueuedFolderRepository(L8P8DataContext context) : base(context)
    {
    }

    /// <summary>
    /// Each row gets a new Id, which the folder's sub-items use as their ParentId.
    /// </summary>
    public Task<QueuedFolder> Add(string name, Guid? parentId, Guid transactionId)
    {
        var queuedFolder = new QueuedFolder
        {
            Id = Guid.NewGuid(),
            Name = name,
            ParentId = parentId,
            TransactionId = transactionId
        };
        return Add(queuedFolder);
    }
}
