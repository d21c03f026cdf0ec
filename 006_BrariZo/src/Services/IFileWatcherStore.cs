/*
 * Watches files and raises FileChanged, an awaitable handler taking two strings and a flag, or
 * FileMoved; watching stops per path or all at once.
 */
using System;
using System.Threading.Tasks;

namespace BrariZo.Services
{
    public interface IFileWatcherStore
    {
        event Func<string, string, bool, Task> FileChanged;
        event Action<string> FileMoved;

        void StartAndWatchFile(string path, string outPath);
        bool CheckIfFileIsInUse(string path);
        bool HasRunningProcess();
        void StopAll();
        void StopWatchingFile(string path);
        void WatchFile(string path);
    }
}
