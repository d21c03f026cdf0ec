/*
 * Keeps two kinds of file watchers in one path-keyed map. One kind watches every fixed drive and
 * deletes any newly created file whose name matches a watched file, reporting it through
 * FileMoved; the other watches a file opened in its associated app and turns each write into a
 * FileChanged save. StartAndWatchFile pairs each opened-file watcher with its process, and OnExit
 * undoes that pairing, waits for any pending save, then deletes the file. Each watcher's latest
 * save is tracked by task and cancellation source, so a newer change ends the wait on an older
 * one. StopAll kills the tracked apps and disposes every watcher.
 */
using AlvoNor.Properties;
using BrariZo.Factories;
using BrariZo.Services;
using System.Diagnostics;

namespace AlvoNor.Stores
{
    /// <summary>
    /// Tracks files opened in external apps and blocks copies of protected files on fixed drives;
    /// one shared lock guards the exit, rename, change and stop-watching paths.
    /// </summary>
    internal class FileWatcherStore : IFileWatcherStore
    {
        readonly INotificationService _notificationService;
        readonly ILocalizationFactory _localizationFactory;
        readonly ILogger _logger;

        /// <summary>
        /// Maps each opened-file watcher to the app started for it. HasRunningProcess reads its
        /// count, and a watcher with no entry here is disposed by OnChanged.
        /// </summary>
        Dictionary<FileSystemWatcher, Process> _processes = new Dictionary<FileSystemWatcher, Process>();
        /// <summary>
        /// Holds both drive watchers, keyed by drive root plus path, and opened-file watchers,
        /// keyed by the path given to StartAndWatchFile. CheckIfFileIsInUse only tests this key
        /// set.
        /// </summary>
        readonly Dictionary<string, FileSystemWatcher> _fileWatchers = new Dictionary<string, FileSystemWatcher>();

        /// <summary>
        /// Together with the next map, holds each watcher's latest save task and the source whose
        /// token ends the wait on that save.
        /// </summary>
        readonly Dictionary<FileSystemWatcher, CancellationTokenSource> _fileChangedTaskCancelationTokens = new Dictionary<FileSystemWatcher, CancellationTokenSource>();
        readonly Dictionary<FileSystemWatcher, Task> _fileChangedTasks = new Dictionary<FileSystemWatcher, Task>();

        /// <summary>
        /// Static, so every instance of the store shares one lock.
        /// </summary>
        static object _lock = new object();

        /// <summary>
        /// Arguments are the changed file's path, the app's launch arguments and the silent-save
        /// setting; the returned task is awaited as the save.
        /// </summary>
        public event Func<string, string, bool, Task> FileChanged;
        public event Action<string> FileMoved;

        public FileWatcherStore(
            INotificationService notificationService,
            ILocalizationFactory localizationFactory,
            ILogger logger)
        {
            _notificationService = notificationService;
            _localizationFactory = localizationFactory;
            _logger = logger;
        }

        /// <summary>
        /// Unhooks each opened app's exit handler before killing it, so tracked apps end with the
        /// vault session without OnExit running for them. The copies are walked because an app
        /// that exited by itself may still be handled by OnExit on another thread.
        /// </summary>
        public void StopAll()
        {
            foreach (var kp in _processes.ToList())
            {
                kp.Value.Exited -= OnExit;
                kp.Value.Kill();
                var fileWatcher = kp.Key;
                fileWatcher.Changed -= OnChanged;
                fileWatcher.Dispose();
            }
            foreach (var fw in _fileWatchers.ToList())
            {
                fw.Value.Renamed -= OnRenamed;
                fw.Value.Dispose();
            }

            // Pending save tasks are only dropped from the maps here; they are neither cancelled
            // nor awaited.
            _fileWatchers.Clear();
            _processes.Clear();

            _fileChangedTasks.Clear();
            _fileChangedTaskCancelationTokens.Clear();
        }

        public bool HasRunningProcess()
        {
            return _processes.Count > 0;
        }

        public void WatchFile(string path)
        {
            // Each fixed drive gets its own watcher, filtered by file name and including
            // subdirectories, so a file of that name created anywhere on the drive raises
            // OnCreated. For a path a\b.txt on drive C: the filter is b.txt and the key is
            // C:\a\b.txt. The key is set through the indexer, so a repeated call replaces the
            // stored entry.
            var drives = DriveInfo.GetDrives();

            foreach (var drive in drives)
            {
                if (drive.DriveType == DriveType.Fixed)
                {
                    var fileWatcher = new FileSystemWatcher(drive.RootDirectory.FullName, Path.GetFileName(path));
                    fileWatcher.EnableRaisingEvents = true;
                    fileWatcher.Created += OnCreated;
                    fileWatcher.IncludeSubdirectories = true;
                    var filePath = drive.RootDirectory.FullName + path;
                    _fileWatchers[filePath] = fileWatcher;
                }
            }
        }

        void OnCreated(object sender, FileSystemEventArgs e)
        {
            // Listeners learn the new copy's path before it is deleted.
            FileMoved.Invoke(e.FullPath);
            File.Delete(e.FullPath);
        }

        public void StopWatchingFile(string path)
        {
            lock (_lock)
            {
                // Rebuilds the same drive-root keys that WatchFile made, so both methods must see
                // the same fixed drives.
                var drives = DriveInfo.GetDrives();

                foreach (var drive in drives)
                {
                    if (drive.DriveType == DriveType.Fixed)
                    {
                        var filePath = drive.RootDirectory.FullName + path;
                        if (_fileWatchers.ContainsKey(filePath))
                        {
                            var watcher = _fileWatchers[filePath];
                            watcher.Created -= OnCreated;
                            watcher.Dispose();
                            _fileWatchers.Remove(filePath);
                            // Checks the path as passed, not the per-drive key. Failed deletes,
                            // such as of a locked file, are ignored.
                            if (File.Exists(path))
                            {
                                try
                                {
                                    File.Delete(path);
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The watcher is registered and enabled before the app starts, so writes from the app's
        /// first moment are caught. Add throws if the path is already a key.
        /// </summary>
        public void StartAndWatchFile(string path, string updatePath)
        {
            try
            {
                var watcher = new FileSystemWatcher(Path.GetDirectoryName(path)!, Path.GetFileName(path));
                _fileWatchers.Add(path, watcher);
                // Only last-write changes raise Changed, so only content saves trigger
                // FileChanged.
                watcher.NotifyFilter = NotifyFilters.LastWrite;
                watcher.Changed += OnChanged;
                watcher.EnableRaisingEvents = true;

                // With shell execute the file opens in its associated app, and updatePath goes in
                // as the arguments; OnChanged later reads it back from StartInfo.Arguments.
                var process = Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, Arguments = updatePath });

                // Start returns null when no new process was started, so there is no exit to track
                // and the watcher is undone.
                if (process == null)
                {
                    watcher.Changed -= OnChanged;
                    watcher.Dispose();
                    _fileWatchers.Remove(path);
                    return;
                }

                // Exited is raised only with this flag set.
                process.EnableRaisingEvents = true;
                process.Exited += OnExit;
                _processes.Add(watcher, process);
            }
            catch
            {
                // Removes the map entry so the path is no longer reported as in use, then
                // rethrows.
                if (_fileWatchers.ContainsKey(path))
                {
                    _fileWatchers.Remove(path);
                }

                throw;
            }
        }

        /// <summary>
        /// Under the lock, drops the watcher and reports the file's new name through FileMoved.
        /// </summary>
        void OnRenamed(object sender, RenamedEventArgs e)
        {
            lock (_lock)
            {
                FileSystemWatcher watcher = sender as FileSystemWatcher;
                watcher.Renamed -= OnRenamed;
                watcher.Dispose();
                _fileWatchers.Remove(watcher.Path);

                FileMoved.Invoke(e.FullPath);
            }
        }

        void OnExit(object sender, EventArgs e)
        {
            FileSystemWatcher watcher;
            Process process;

            lock (_lock)
            {
                // Sleeps one second while holding the lock, so every other lock user waits as
                // well.
                Thread.Sleep(1000);
                process = (Process)sender;
                // StopAll may have cleared the app while this handler waited; nothing is left to do.
                watcher = _processes.FirstOrDefault(kp => kp.Value == process).Key;
                if (watcher == null)
                {
                    return;
                }
                watcher.Changed -= OnChanged;
                watcher.Dispose();
                try
                {
                    process.Exited -= OnExit;
                    process.Dispose();

                }
                catch (Exception ex)
                {
                    _logger.Log(ex);
                }

                finally
                {
                    // StartInfo.FileName is the path given to StartAndWatchFile, so it matches the
                    // _fileWatchers key; FileInfo only supplies the name shown in the notice.
                    FileInfo info = new FileInfo(process.StartInfo.FileName);
                    _fileWatchers.Remove(process.StartInfo.FileName);
                    _processes.Remove(watcher);
                    _notificationService.Info(_localizationFactory.GetFileClosedInfoMessage(info.Name));

                    lock (_lock)
                    {
                        // In the background, waits for the latest save stored for this watcher,
                        // forgets it, and only then deletes the watched file, so a save in
                        // progress still finds the file.
                        Task.Run(async () =>
                        {
                            Task fileChangedTask;
                            lock (_lock)
                            {
                                _fileChangedTasks.TryGetValue(watcher, out fileChangedTask);
                            }
                            if (fileChangedTask != null)
                            {
                                await fileChangedTask;
                            }

                            lock (_lock)
                            {
                                _fileChangedTaskCancelationTokens.Remove(watcher);
                                _fileChangedTasks.Remove(watcher);
                            }

                            // Because the filter is the bare file name, joining it with the
                            // watched folder rebuilds the full path.
                            var file = Path.Combine(watcher.Path, watcher.Filter);
                            try
                            {
                                File.Delete(file);

                            }
                            catch
                            {
                            }
                        });
                    }
                }
            }
        }

        async void OnChanged(object source, FileSystemEventArgs e)
        {
            var watcher = source as FileSystemWatcher;
            Process process;

            // Change events arrive on several pool threads, so the shared dictionaries are only
            // touched under the lock.
            lock (_lock)
            {
                // A change from a watcher whose app is no longer tracked ends that watching
                // instead of saving.
                if (!_processes.TryGetValue(watcher, out process))
                {
                    watcher.Changed -= OnChanged;
                    watcher.Dispose();
                    _fileWatchers.Remove(watcher.Path);
                    return;
                }
            }

            if (e.ChangeType == WatcherChangeTypes.Changed)
            {
                try
                {
                    CancellationTokenSource cancelationTokenSource;
                    lock (_lock)
                    {
                        // A newer change cancels the previous wait and starts a fresh source. Only
                        // WaitAsync gets the token, so the earlier save itself keeps running.
                        // Example: after writes 1 and 2, handler 1's wait on token A is cancelled
                        // and ends silently, and only handler 2 shows the modified notice.
                        if (_fileChangedTaskCancelationTokens.TryGetValue(watcher, out cancelationTokenSource))
                        {
                            cancelationTokenSource.Cancel();
                            _fileChangedTaskCancelationTokens.Remove(watcher);
                            _fileChangedTasks.Remove(watcher);
                            cancelationTokenSource = new CancellationTokenSource();
                        }
                        else
                        {
                            cancelationTokenSource = new CancellationTokenSource();
                        }
                    }

                    // Invoked outside the lock, so the subscriber's save runs without blocking
                    // other handlers.
                    var task = FileChanged.Invoke(e.FullPath, process.StartInfo.Arguments, Settings.Default.SaveChangesSilent);

                    // Set rather than added: a change on another thread may have stored its own
                    // save for this watcher meanwhile.
                    lock (_lock)
                    {
                        _fileChangedTaskCancelationTokens[watcher] = cancelationTokenSource;
                        _fileChangedTasks[watcher] = task;
                    }
                    // A cancelled token throws TaskCanceledException here, which the catch below
                    // swallows, so no notice is shown.
                    await task.WaitAsync(cancelationTokenSource.Token);

                    lock (_lock)
                    {
                        _fileChangedTasks.Remove(watcher);
                        _fileChangedTaskCancelationTokens.Remove(watcher);
                    }

                    _notificationService.Info(_localizationFactory.GetFileModifiedInfoMessage(e.Name));
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception ex)
                {
                    _logger.Log(ex);
                }
            }
        }

        /// <summary>
        /// True for any tracked key, whether it belongs to a drive watcher or to an opened file.
        /// </summary>
        public bool CheckIfFileIsInUse(string path)
        {
            if (_fileWatchers.ContainsKey(path))
            {
                return true;
            }

            return false;
        }
    }
}
