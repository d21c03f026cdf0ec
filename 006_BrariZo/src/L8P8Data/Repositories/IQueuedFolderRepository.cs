using L8P8Data.Models;

namespace L8P8Data.Repositories;

/// <summary>
/// Add, Delete and RemoveAll only stage changes; SaveChanges writes them.
/// </summary>
public interface IQueuedFolderRepository
{
    Task<QueuedFolder> Add(string name, Guid? parentId, Guid transactionId);
    void Delete(QueuedFolder queuedFolder);
    void RemoveAll();
    void SaveChanges();
    IQueryable<QueuedFolder> GetAll();
}
