using L8P8Data.Models;

namespace L8P8Data.Repositories;

/// <summary>
/// What the file and folder queues share over their table. Delete and RemoveAll only stage
/// changes; SaveChanges writes them. Imports run at the same time over the one context, so each
/// call holds it alone.
/// </summary>
public abstract class QueuedItemRepository<T> where T : QueuedItem
{
    protected readonly L8P8DataContext _context;

    protected QueuedItemRepository(L8P8DataContext context)
    {
        _context = context;
    }

    protected Task<T> Add(T queuedItem)
    {
        lock (_context) _context.Set<T>().Add(queuedItem);
        return Task.FromResult(queuedItem);
    }

    public void Delete(T queuedItem)
    {
        lock (_context) _context.Set<T>().Remove(queuedItem);
    }

    public void RemoveAll()
    {
        lock (_context) _context.Set<T>().RemoveRange(_context.Set<T>());
    }

    public void SaveChanges()
    {
        lock (_context) _context.SaveChanges();
    }

    public IQueryable<T> GetAll()
    {
        return _context.Set<T>();
    }
}
