/*
 * Keeps background process models and raises ProcessAdded or ProcessRemoved so that listeners can
 * follow changes to the collection.
 */
using Domain.Models;
using System;

namespace BrariZo.Services
{
    public interface IBackgroundProcessStore
    {
        event Action<BackgroundProcessModel> ProcessAdded;
        event Action<BackgroundProcessModel> ProcessRemoved;

        void AddBackgroundProcess(BackgroundProcessModel item);
        void RemoveBackgroundProcess(BackgroundProcessModel item);
    }
}
