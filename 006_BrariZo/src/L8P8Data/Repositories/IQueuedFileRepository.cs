using L8P8Data.Models;

namespace L8P8Data.Repositories;

/// <summary>
/// Add, Delete and RemoveAll only stage changes; SaveChanges writes them.
/// </summary>
public interface IQueuedFileRepository
{
    Task<QueuedFile> Add(string name, string fullName, Guid? parentId, Guid transactionId);
    void Delete(QueuedFile queuedFile);
    void RemoveAll();
    void SaveChanges();
    IQueryable<QueuedFile> GetAll();
}
