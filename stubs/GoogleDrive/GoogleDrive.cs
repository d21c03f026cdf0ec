// Stand-in for the Google Drive cloud-storage plugin (CloudStoragePlugin.GoogleDrive). The Drive
// client library isn't served here and Drive and Google's sign-in can't be had, so this plugin keeps
// its stores (folders <root>/<parent>/<store>) and their files in a local root folder, given by the
// MYSAFE_GOOGLEDRIVE_ROOT environment variable (default: <LocalApplicationData>/MySafe/GoogleDrive).
// Sign-in, the current store and the remote ids live in <root>/.state.json, so a new instance sees them.
using System.Text.Json;

namespace CloudStoragePlugin.GoogleDrive
{
    public class GoogleDrive : ICloudStoragePlugin
    {
        private class State
        {
            public bool SignedIn { get; set; }
            public string? Email { get; set; }
            public string? AccountId { get; set; }
            public string? StoreId { get; set; }
            /// <summary>Remote id to path (relative to the root) of every store and file.</summary>
            public Dictionary<string, string> Items { get; set; } = new();
        }

        private static readonly object Lock = new();
        private readonly string _root;

        public GoogleDrive()
        {
            _root = Path.GetFullPath(Environment.GetEnvironmentVariable("MYSAFE_GOOGLEDRIVE_ROOT") is { Length: > 0 } root
                ? root
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MySafe", "GoogleDrive"));
            Directory.CreateDirectory(_root);
        }

        private string StatePath => Path.Combine(_root, ".state.json");

        private T Use<T>(Func<State, T> action, bool save = false)
        {
            lock (Lock)
            {
                var state = File.Exists(StatePath) ? JsonSerializer.Deserialize<State>(File.ReadAllText(StatePath))! : new State();
                var result = action(state);
                if (save)
                {
                    File.WriteAllText(StatePath, JsonSerializer.Serialize(state));
                }
                return result;
            }
        }

        private void Use(Action<State> action, bool save = false)
        {
            Use(state =>
            {
                action(state);
                return 0;
            }, save);
        }

        private static void SignedIn(State state)
        {
            if (!state.SignedIn)
            {
                throw new UnauthorizedAccessException("Not signed in to Google Drive.");
            }
        }

        /// <summary>The id kept for a path, or a new one for a path not seen before.</summary>
        private string IdOf(State state, string fullPath)
        {
            var relative = Path.GetRelativePath(_root, fullPath);
            var id = state.Items.FirstOrDefault(i => i.Value == relative).Key;
            if (id == null)
            {
                id = Guid.NewGuid().ToString("N");
                state.Items[id] = relative;
            }
            return id;
        }

        private string PathOf(State state, string id)
        {
            SignedIn(state);
            return state.Items.TryGetValue(id, out var relative) && Path.Exists(Path.Combine(_root, relative))
                ? Path.Combine(_root, relative)
                : throw new FileNotFoundException($"No item with id {id}.");
        }

        private string StorePath(State state)
        {
            SignedIn(state);
            return state.StoreId != null ? PathOf(state, state.StoreId) : throw new InvalidOperationException("No store is set.");
        }

        private string FileInStore(State state, string name)
        {
            var path = Path.Combine(StorePath(state), Path.GetFileName(name));
            return File.Exists(path) ? path : throw new FileNotFoundException($"No file named {name}.", name);
        }

        private static Stream Copy(string source, string target, CancellationToken token, Action<long>? progressChanged)
        {
            var output = new FileStream(target, FileMode.Create, FileAccess.Write);
            using (var input = File.OpenRead(source))
            {
                var buffer = new byte[81920];
                long done = 0;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    token.ThrowIfCancellationRequested();
                    output.Write(buffer, 0, read);
                    done += read;
                    progressChanged?.Invoke(done);
                }
            }
            output.Flush();
            return output;
        }

        private static void CopyAndClose(string source, string target, CancellationToken token, Action<long>? progressChanged)
        {
            Copy(source, target, token, progressChanged).Dispose();
        }

        private long UsedSize()
        {
            return Directory.EnumerateDirectories(_root)
                .SelectMany(d => Directory.EnumerateFiles(d, "*", SearchOption.AllDirectories))
                .Sum(f => new FileInfo(f).Length);
        }

        public string GetName()
        {
            return "Google Drive";
        }

        public string GetAssemblyName()
        {
            return typeof(GoogleDrive).Assembly.GetName().Name!;
        }

        public string GetVersion()
        {
            return typeof(GoogleDrive).Assembly.GetName().Version!.ToString();
        }

        /// <summary>Capacity is the space used here plus the free space of the root's drive.</summary>
        public async Task<ICloudStoragePlugin.UserInfo> GetUserInfo()
        {
            return Use(state =>
            {
                SignedIn(state);
                var used = UsedSize();
                return new ICloudStoragePlugin.UserInfo
                {
                    Id = state.AccountId,
                    FullName = Environment.UserName,
                    Email = state.Email,
                    Capacity = used + new DriveInfo(_root).AvailableFreeSpace,
                    UsedSize = used
                };
            });
        }

        /// <summary>The remote name is the file's name; a file of that name in the store is replaced and keeps its id.</summary>
        public async Task<string> UploadFile(string filePath, CancellationToken token, Action<long>? progressChanged = null)
        {
            return Use(state =>
            {
                var target = Path.Combine(StorePath(state), Path.GetFileName(filePath));
                CopyAndClose(filePath, target, token, progressChanged);
                return IdOf(state, target);
            }, true);
        }

        public async Task UpdateFile(string filePath, string remoteId, CancellationToken token, Action<long>? progressChanged = null)
        {
            Use(state =>
            {
                CopyAndClose(filePath, PathOf(state, remoteId), token, progressChanged);
            });
        }

        public async Task UpdateFileByName(string filePath, string name, Action<long>? progressChanged = null)
        {
            Use(state =>
            {
                CopyAndClose(filePath, FileInStore(state, name), CancellationToken.None, progressChanged);
            });
        }

        public Task<string> UploadFile(string filePath, Action<long>? progressChanged = null)
        {
            return UploadFile(filePath, CancellationToken.None, progressChanged);
        }

        public Task UpdateFile(string filePath, string remoteId, Action<long>? progressChanged = null)
        {
            return UpdateFile(filePath, remoteId, CancellationToken.None, progressChanged);
        }

        /// <summary>Returns the written outFile stream, already flushed; the caller disposes it.</summary>
        public Stream DownloadFile(string fileMetadata, string outFile, Action<long?, long>? progressChanged = null)
        {
            return Use(state =>
            {
                var source = PathOf(state, fileMetadata);
                var total = new FileInfo(source).Length;
                return Copy(source, outFile, CancellationToken.None, done => progressChanged?.Invoke(total, done));
            });
        }

        public Stream DownloadFileByName(string name, string outFile, out string? remoteId, Action<long?, long>? progressChanged = null)
        {
            var id = Use(state => IdOf(state, FileInStore(state, name)), true);
            remoteId = id;
            return DownloadFile(id, outFile, progressChanged);
        }

        public async Task DeleteItem(string itemId)
        {
            Use(state =>
            {
                var path = PathOf(state, itemId);
                var relative = state.Items[itemId];
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                else
                {
                    File.Delete(path);
                }
                foreach (var id in state.Items.Where(i => i.Value == relative || i.Value.StartsWith(relative + Path.DirectorySeparatorChar)).Select(i => i.Key).ToList())
                {
                    state.Items.Remove(id);
                }
                if (state.StoreId != null && !state.Items.ContainsKey(state.StoreId))
                {
                    state.StoreId = null;
                }
            }, true);
        }

        public async Task DeleteFileByName(string name)
        {
            await DeleteItem(Use(state => IdOf(state, FileInStore(state, name)), true));
        }

        /// <summary>The stores (<root>/<parent>/<store>) whose parent folder name contains userId; "" lists all.</summary>
        public async Task<List<ICloudStoragePlugin.BackupFolder>> GetStores(string userId = "")
        {
            return Use(state =>
            {
                SignedIn(state);
                return Directory.EnumerateDirectories(_root)
                    .Where(parent => Path.GetFileName(parent).Contains(userId ?? ""))
                    .SelectMany(Directory.EnumerateDirectories)
                    .Select(store => new ICloudStoragePlugin.BackupFolder { Id = IdOf(state, store), Name = Path.GetFileName(store) })
                    .ToList();
            }, true);
        }

        /// <summary>Signs in at once: the login hint, if given, becomes the account's email.</summary>
        public async Task<ICloudStoragePlugin.AuthenticationResult> Authenticate(string loginHint = "")
        {
            return Use(state =>
            {
                state.SignedIn = true;
                state.Email = string.IsNullOrEmpty(loginHint) ? state.Email ?? $"{Environment.UserName}@localhost" : loginHint;
                state.AccountId ??= Guid.NewGuid().ToString("N");
                return new ICloudStoragePlugin.AuthenticationResult { Data = state.Email, Success = true };
            }, true);
        }

        public void Authorize()
        {
            Use(state =>
            {
                SignedIn(state);
            });
        }

        public async Task<long> GetTotalSize()
        {
            return Use(state =>
            {
                SignedIn(state);
                return UsedSize();
            });
        }

        public void SetStore(string storeId)
        {
            Use(state =>
            {
                state.StoreId = Directory.Exists(PathOf(state, storeId)) ? storeId : throw new DirectoryNotFoundException($"No store with id {storeId}.");
            }, true);
        }

        public Task DeleteStore(string storeId)
        {
            return DeleteItem(storeId);
        }

        public Task DeleteCurrentStore()
        {
            var storeId = Use(state => state.StoreId);
            return storeId == null ? Task.CompletedTask : DeleteStore(storeId);
        }

        public async Task RenameItem(string remoteId, string newName)
        {
            Use(state =>
            {
                var path = PathOf(state, remoteId);
                var target = Path.Combine(Path.GetDirectoryName(path)!, newName);
                if (File.Exists(path))
                {
                    File.Move(path, target);
                }
                else
                {
                    Directory.Move(path, target);
                }
                var from = state.Items[remoteId];
                var to = Path.GetRelativePath(_root, target);
                foreach (var item in state.Items.Where(i => i.Value == from || i.Value.StartsWith(from + Path.DirectorySeparatorChar)).ToList())
                {
                    state.Items[item.Key] = to + item.Value.Substring(from.Length);
                }
            }, true);
        }

        /// <summary>Creates (or reuses) the store <root>/<userId>/<storeName> and makes it current.</summary>
        public async Task<bool> InitializeStore(string userId, string storeName)
        {
            return Use(state =>
            {
                SignedIn(state);
                var store = Directory.CreateDirectory(Path.Combine(_root, userId, storeName)).FullName;
                state.StoreId = IdOf(state, store);
                return true;
            }, true);
        }

        public async IAsyncEnumerable<ICloudStoragePlugin.CloudStorageFile> GetFileListing()
        {
            var files = Use(state => Directory.EnumerateFiles(StorePath(state))
                .Select(f => new ICloudStoragePlugin.CloudStorageFile { Id = IdOf(state, f), Name = Path.GetFileName(f) })
                .ToList(), true);
            foreach (var file in files)
            {
                yield return file;
            }
        }

        /// <summary>Signs out and forgets the current store, so the plugin is no longer enabled.</summary>
        public void Logout()
        {
            Use(state =>
            {
                state.SignedIn = false;
                state.StoreId = null;
            }, true);
        }

        public async Task<string?> GetRemoteIdByName(string name)
        {
            return Use(state => IdOf(state, FileInStore(state, name)), true);
        }

        /// <summary>Authenticate completes at once, so there is never a sign-in to cancel.</summary>
        public void CancelAuthentication()
        {
        }

        /// <summary>Enabled while signed in with a current store.</summary>
        public bool GetPluginEnabledState()
        {
            return Use(state => state.SignedIn && state.StoreId != null && state.Items.TryGetValue(state.StoreId, out var store) && Directory.Exists(Path.Combine(_root, store)));
        }
    }
}
