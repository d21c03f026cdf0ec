using L8P8Data.Models;

namespace L8P8Data.Repositories;

/// <summary>
/// What the file and folder queues share over their table. Delete and RemoveAll only stage
/// changes; SaveChanges writes them.
/// </summary>
public abstract class QueuedItemRepository<T> where T : QueuedItem
{
    protected readonly L8P8DataContext _context;

    protected QueuedItemRepository(L8P8DataContext context)
    {
        _context = context;
    }

    public void Delete(T queuedItem)
    {
        _context.Set<T>().Remove(queuedItem);
    }

    public void RemoveAll()
    {
        _context.Set<T>().RemoveRange(_context.Set<T>());
    }

    public void SaveChanges()
    {
        _context.SaveChanges();
    }

    public IQueryable<T> GetAll()
    {
        return _context.Set<T>();
    }
}
