/*
 * Wraps a cloud storage plugin and a REST client behind one backup service. A single flag,
 * _backupEnabled, gates the delete and restore calls: deletes do nothing when it is off, and
 * restores throw BrokenFileException. InitializeBackupStatus sets up the plugin and reads that
 * flag from it. Every plugin call fetches the plugin from the provider again, and most of them
 * assume it exists. Uploads and updates of a SecureFolderItem, and UpdateFile by path, register a
 * cancellation source in a shared list so that CancelAllTasks can stop them. Status changes are
 * announced through BackupStatusChanged.
 */
using Domain.Exceptions;
using BrariZo.Handlers;
using BrariZo.Models;
using BrariZo.Plugins;
using BrariZo.Providers;
using BrariZo.WebServices;

namespace BrariZo.Services;

/// <summary>
/// The HttpClient serves only the REST endpoints (used storages, login hints, storage consumption);
/// file transfers go through the plugin.
/// </summary>
public class BackupService(
    HttpClient httpClient,
    IFileService fileService,
    ICloudStoragePluginProvider cloudStoragePluginProvider,
    ILogger logger)
    : IBackupService
{
    /// <summary>
    /// Starts false, so until InitializeBackupStatus or SetBackupStatus runs, deletes are skipped
    /// and restores throw BrokenFileException.
    /// </summary>
    private bool _backupEnabled;
    private readonly HttpClient _httpClient = WithDayTimeout(httpClient);

    /// <summary>
    /// Changes the injected client itself, so every holder of that instance gets the one-day
    /// timeout. HttpClient rejects a Timeout change once it has sent a request, so this must run
    /// before the client is first used.
    /// </summary>
    private static HttpClient WithDayTimeout(HttpClient client)
    {
        client.Timeout = TimeSpan.FromDays(1);
        return client;
    }

    /// <exception cref="Exceptions.BrokenFileException"/>
    /// <exception cref="FileRestoreException"/>
    /// <exception cref="HttpRequestException"/>
    public Task DeleteFileByName(string name)
    {
        // Two cases yield a completed task: backup is off, or the provider returns no plugin.
        // Callers can therefore await the result without checks.
        return _backupEnabled ? cloudStoragePluginProvider.GetInitializedPlugin()?.DeleteFileByName(name) ?? Task.CompletedTask : Task.CompletedTask;
    }
    
    /// <exception cref="Exceptions.BrokenFileException"/>
    /// <exception cref="FileRestoreException"/>
    /// <exception cref="HttpRequestException"/>
    public Task DeleteFile(string remoteId)
    {
        return _backupEnabled ? cloudStoragePluginProvider.GetInitializedPlugin()?.DeleteItem(remoteId) ?? Task.CompletedTask : Task.CompletedTask;
    }

    /// <exception cref="HttpRequestException"/>
    public Task<List<string>> GetUsedCloudStorages()
    {
        return _httpClient.GetRequest<List<string>>(RestAPIConstants.usedCloudStorages);
    }
    
    /// <exception cref="HttpRequestException"/>
    public Task AddCloudStorageLoginHint(string loginHint)
    {
        // The hint goes in the query string, and null becomes empty. For example, "a+b@x" is sent
        // as email=a%2Bb%40x.
        return _httpClient.PostRequest($"{RestAPIConstants.cloudStorageLoginHint}?email={Uri.EscapeDataString(loginHint ?? "")}");
    }
    
    /// <exception cref="HttpRequestException"/>
    public Task RemoveCloudStorageLoginHint(string loginHint)
    {
        // Uses the same escaping as AddCloudStorageLoginHint, so the removal targets the same
        // query value.
        return _httpClient.DeleteRequest($"{RestAPIConstants.cloudStorageLoginHint}?email={Uri.EscapeDataString(loginHint ?? "")}");
    }

    /// <exception cref="FileRestoreException"/>
    /// <exception cref="Exceptions.BrokenFileException"/>
    public string RestoreManifest()
    {
        if (_backupEnabled)
        {
            try
            {
                var plugin = cloudStoragePluginProvider.GetInitializedPlugin();
                // With no plugin there is nothing to restore from. Backup is switched off,
                // listeners are told, and an empty name is returned instead of an exception.
                if (plugin == null)
                {
                    _backupEnabled = false;
                    BackupStatusChanged?.Invoke();
                    return "";
                }
                var appDataPath = fileService.GetAppDataPath();
                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }
                var manifestPath =  Path.Combine(appDataPath, "manifest.archive");
                // A stale local manifest is removed first; if that deletion fails, the failure is
                // ignored and the download still proceeds.
                if (File.Exists(manifestPath))
                {
                    try
                    {
                        File.Delete(manifestPath);
                    }
                    catch
                    {
                        // ignored
                    }
                }
                // The out value names the cloud storage the manifest came from and is the method's
                // result. The stream is flushed and then disposed by the using.
                using var stream = plugin.DownloadFileByName("manifest.archive", manifestPath, out var registeredCloudStorage);
                stream.Flush();
                return registeredCloudStorage;
                
            }
            catch (HttpRequestException e)
            {
                // A 404 becomes FileNotFoundException so callers can tell a missing manifest from
                // other HTTP errors. It leaves the method directly, because an exception thrown
                // inside a catch is not caught by that catch's siblings.
                if (e.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    throw new FileNotFoundException();
                }
                throw;
            }
            catch (FileNotFoundException)
            {
                // Rethrown as is, so the general catch below does not wrap it into
                // FileRestoreException.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is logged here and reported only as FileRestoreException.
                logger.Log(e);
                throw new FileRestoreException();
            }
        }
        // Reached only when backup is off.
        throw new Exceptions.BrokenFileException();
    }
    
    /// <exception cref="FileRestoreException"/>
    /// <exception cref="Exceptions.BrokenFileException"/>
    /// <exception cref="HttpRequestException"/>
    public async Task RestoreFile(string remoteId, string restorePath)
    {
        if (_backupEnabled)
        {
            try
            {
                using var stream = cloudStoragePluginProvider.GetInitializedPlugin()!.DownloadFile(remoteId, restorePath);
                stream.Flush();
            }
            catch (HttpRequestException)
            {
                // Network errors keep their type. Every other failure becomes
                // FileRestoreException, without logging.
                throw;
            }
            catch
            {
                throw new FileRestoreException();
            }
        }
        else
        {
            throw new Exceptions.BrokenFileException();
        }
    }
    
    /// <exception cref="FileRestoreException"/>
    /// <exception cref="Exceptions.BrokenFileException"/>
    /// <exception cref="HttpRequestException"/>
    public async Task<string> RestoreFileByName(string name, string restorePath)
    {
        if (_backupEnabled)
        {
            try
            {
                // Works like RestoreFile, but returns the storage name that the plugin reports
                // through the out value.
                using var stream = cloudStoragePluginProvider.GetInitializedPlugin()!.DownloadFileByName(name, restorePath, out var registeredCloudStorage);
                stream.Flush();
                return registeredCloudStorage;
            }
            catch (HttpRequestException)
            {
                throw;
            }
            catch
            {
                throw new Domain.Exceptions.FileRestoreException();
            }
        }
        else
        {
            throw new Exceptions.BrokenFileException();
        }
    }

    /// <exception cref="FileNotFoundException"/>
    /// <exception cref="NotSupportedException"/>
    /// <exception cref="KeyNotFoundException"/>
    /// <exception cref="Exceptions.BrokenFileException"/>
    public async Task<IAsyncEnumerable<CloudStoragePlugin.ICloudStoragePlugin.CloudStorageFile>> GetFileListing()
    {
        // The plugin's listing is handed back without being enumerated here.
        return cloudStoragePluginProvider.GetInitializedPlugin()!.GetFileListing();
    }

    public event Action? BackupStatusChanged;
    /// <summary>
    /// Holds one source per running tracked transfer; each entry is removed and disposed when that
    /// transfer ends, also when it throws.
    /// </summary>
    private List<CancellationTokenSource> _taskCancelationTokens = [];
    
    /// <summary>
    /// Only sources still in the list are cancelled. Transfers started through UpdateFileByName or
    /// UploadFile(string) register no source and keep running.
    /// </summary>
    public void CancelAllTasks()
    {
        foreach (var cts in _taskCancelationTokens)
        {
            cts.Cancel();
        }
    }
    
    public void SetBackupStatus(bool status)
    {
        _backupEnabled = status;
        // Turning backup off also starts deleting the current remote store; that task is not
        // awaited, so listeners are notified before the deletion finishes, and a failure is logged.
        if (!status)
        {
            DeleteAllBackups();
        }
        BackupStatusChanged?.Invoke();
    }

    /// <summary>
    /// Unlike SetBackupStatus(false), this only clears the flag and notifies listeners; remote
    /// backups are left in place.
    /// </summary>
    public void DisableBackup()
    {
        _backupEnabled = false;
        BackupStatusChanged?.Invoke();
    }

    public async Task DeleteBackup()
    {
        // With no plugin this does nothing.
        var plugin = cloudStoragePluginProvider.GetInitializedPlugin();
        if (plugin != null)
        {
            // User info is read before the current store is deleted, and its email is used for the
            // hint removal at the end.
            var userInfo = await plugin.GetUserInfo();
            await plugin.DeleteCurrentStore();
            var remainingStores = await plugin.GetStores("");
            var stores = remainingStores.ToList();
            // If other stores remain, the login hint is kept; it is removed only when none are
            // left.
            if (stores.Any())
            {
                return;
            }
            await RemoveCloudStorageLoginHint(userInfo.Email);
        }
    }

    public void InitializeBackupStatus()
    {
        // Must run before the members that dereference GetInitializedPlugin with the
        // null-forgiving operator. The enabled flag is then taken from the plugin's own state.
        cloudStoragePluginProvider.InitializePlugin("GoogleDrive");
        _backupEnabled = cloudStoragePluginProvider.GetInitializedPlugin()!.GetPluginEnabledState();
        BackupStatusChanged?.Invoke();
    }

    public async Task<StorageConsumption> GetStorageConsumption()
    {
        return await _httpClient.GetRequest<StorageConsumption>(RestAPIConstants.storageConsumption);
    }

    /// <summary>
    /// async void: the caller cannot observe a failure of DeleteBackup, so it is logged here.
    /// </summary>
    public async void DeleteAllBackups()
    {
        try
        {
            await DeleteBackup();
        }
        catch (Exception e)
        {
            logger.Log(e);
        }
    }

    public bool GetBackupStatus()
    {
        return _backupEnabled;
    }

    public Task<string> GetRemoteIdByName(string name)
    {
        return cloudStoragePluginProvider.GetInitializedPlugin()!.GetRemoteIdByName(name);
    }

    public void Authorize()
    {
        try
        {
            // Authorization is attempted only while backup is on, and any exception it throws is
            // swallowed.
            if (GetBackupStatus())
            {
                cloudStoragePluginProvider.GetInitializedPlugin()!.Authorize();
            }
        }
        catch
        {
            // ignored
        }
    }

    public async Task<bool> CheckIfFileExists(SecureFolderItem file)
    {
        try
        {
            // Only FileNotFoundException counts as absent. Any other error, such as a network
            // failure, is reported as the file existing.
            await GetRemoteIdByName(file.GetFileName());
            return true;
        }
        catch (FileNotFoundException)
        {
            return false;
        }
        catch
        {
            return true;
        }
    }

    public async Task UpdateFile(SecureFolderItem file, IProgressHandler? updateProgressHandler)
    {
        var plugin = cloudStoragePluginProvider.GetInitializedPlugin()!;
        // The source is added before the transfer and removed in finally. The finally runs before
        // the using disposes the source, so once the method ends the list holds no disposed
        // source.
        using var cts = new CancellationTokenSource();
        _taskCancelationTokens.Add(cts);
        var filePath = fileService.GetRelativePath(file.Name);
        try
        {
            // The local path is built from the file name through GetRelativePath, and the target
            // is RemoteId, which UploadFile sets. A null handler passes no progress callback.
            await plugin.UpdateFile(fileService.GetRelativePath(file.GetFileName()), file.RemoteId!, cts.Token, updateProgressHandler == null ? null : new Action<long>(updateProgressHandler.ProgressChanged));
        }
        finally
        {
            _taskCancelationTokens.Remove(cts);
        }
    }

    public async Task<string> UploadFile(SecureFolderItem file, IProgressHandler? uploadProgressHandler)
    {
        var plugin = cloudStoragePluginProvider.GetInitializedPlugin()!;
        using var cts = new CancellationTokenSource();
        _taskCancelationTokens.Add(cts);
        var path = fileService.GetRelativePath(file.GetFileName());
        try
        {
            var remoteId = await plugin.UploadFile(path, cts.Token, uploadProgressHandler == null ? null : new Action<long>(uploadProgressHandler.ProgressChanged));
            // Storing the new id on the item lets a later UpdateFile(SecureFolderItem) target the
            // same remote file.
            file.RemoteId = remoteId;
            return remoteId;
        }
        finally
        {
            _taskCancelationTokens.Remove(cts);
        }
    }

    public async Task UpdateFile(string filePath, string remoteId, IProgressHandler? updateProgressHandler = null)
    {
        using var cts = new CancellationTokenSource();
        _taskCancelationTokens.Add(cts);
        try
        {
            await cloudStoragePluginProvider.GetInitializedPlugin()!.UpdateFile(filePath, remoteId, cts.Token, updateProgressHandler == null ? null : new Action<long>(updateProgressHandler.ProgressChanged));
        }
        finally
        {
            _taskCancelationTokens.Remove(cts);
        }
    }
    
    public async Task UpdateFileByName(string filePath, string name, IProgressHandler? updateProgressHandler = null)
    {
        // Not tracked in _taskCancelationTokens and given no token, so CancelAllTasks cannot stop
        // it.
        await cloudStoragePluginProvider.GetInitializedPlugin()!.UpdateFileByName(filePath, name, updateProgressHandler == null ? null : new Action<long>(updateProgressHandler.ProgressChanged));
    }

    public async Task<string> UploadFile(string filePath, IProgressHandler? uploadProgressHandler = null)
    {
        // Also untracked; no cancellation token is passed to the plugin.
        return await cloudStoragePluginProvider.GetInitializedPlugin()!.UploadFile(filePath, uploadProgressHandler == null ? null : new Action<long>(uploadProgressHandler.ProgressChanged));
    }
}
