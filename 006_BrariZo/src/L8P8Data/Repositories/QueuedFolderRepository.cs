using L8P8Data.Models;

namespace L8P8Data.Repositories;

public class QueuedFolderRepository : IQueuedFolderRepository
{
    private readonly L8P8DataContext _context;

    public QueuedFolderRepository(L8P8DataContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Each row gets a new Id, which the folder's sub-items use as their ParentId.
    /// </summary>
    public async Task<QueuedFolder> Add(string name, Guid? parentId, Guid transactionId)
    {
        var queuedFolder = new QueuedFolder
        {
            Id = Guid.NewGuid(),
            Name = name,
            ParentId = parentId,
            TransactionId = transactionId
        };
        await _context.QueuedFolders.AddAsync(queuedFolder);
        return queuedFolder;
    }

    public void Delete(QueuedFolder queuedFolder)
    {
        _context.QueuedFolders.Remove(queuedFolder);
    }

    public void RemoveAll()
    {
        _context.QueuedFolders.RemoveRange(_context.QueuedFolders);
    }

    public void SaveChanges()
    {
        _context.SaveChanges();
    }

    public IQueryable<QueuedFolder> GetAll()
    {
        return _context.QueuedFolders;
    }
}
