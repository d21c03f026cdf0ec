/*
 * Keeps the running background processes in a list guarded by its own lock. ProcessAdded or
 * ProcessRemoved is raised after each change, outside the lock, so listeners never run while the
 * lock is held.
 */
using Domain.Models;
using BrariZo.Services;

namespace AlvoNor.Stores;

/// <summary>
/// Keeps the running background processes shown in the hidden background-processes window.
/// </summary>
internal class BackgroundProcessStore : IBackgroundProcessStore
{
    private readonly List<BackgroundProcessModel> _processes = new();

    public event Action<BackgroundProcessModel>? ProcessAdded;
    public event Action<BackgroundProcessModel>? ProcessRemoved;

    public void AddBackgroundProcess(BackgroundProcessModel item)
    {
        lock (_processes) _processes.Add(item);
        ProcessAdded?.Invoke(item);
    }

    public void RemoveBackgroundProcess(BackgroundProcessModel item)
    {
        bool removed;
        // Removing an unknown or already removed item raises no event.
        lock (_processes) removed = _processes.Remove(item);
        if (removed)
        {
            ProcessRemoved?.Invoke(item);
        }
    }
}
