/*
 * Wraps one ICloudStoragePlugin and forwards every call to it unchanged, passing the same
 * arguments and returning the wrapped result, so one instance can be handed out both as
 * ICloudStoragePluginProxy and as ICloudStoragePlugin. No member adds state, checks or error
 * handling of its own. Tasks come back unawaited, so any failure inside the plugin shows up only
 * where the caller awaits or reads the result.
 */
using CloudStoragePlugin;
using BrariZo.Plugins;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BrariZo.Services
{
    public class CloudStoragePluginProxy : ICloudStoragePluginProxy, ICloudStoragePlugin
    {
        /// <summary>
        /// The single wrapped plugin, fixed at construction. Every member below dereferences it, so
        /// a null passed in fails on the first call rather than here.
        /// </summary>
        private readonly ICloudStoragePlugin _plugin;

        public CloudStoragePluginProxy(ICloudStoragePlugin plugin)
        {
            _plugin = plugin;
        }

        /// <summary>
        /// The caller's login hint, including the default, reaches the plugin unchanged.
        /// </summary>
        public Task<ICloudStoragePlugin.AuthenticationResult> Authenticate(string loginHint = "")
        {
            return _plugin.Authenticate(loginHint);
        }

        public void Authorize()
        {
            _plugin.Authorize();
        }

        public void CancelAuthentication()
        {
            _plugin.CancelAuthentication();
        }

        public Task DeleteCurrentStore()
        {
            return _plugin.DeleteCurrentStore();
        }

        public Task DeleteFileByName(string name)
        {
            return _plugin.DeleteFileByName(name);
        }

        public Task DeleteItem(string itemId)
        {
            return _plugin.DeleteItem(itemId);
        }

        public Task DeleteStore(string storeId)
        {
            return _plugin.DeleteStore(storeId);
        }

        public Stream DownloadFile(string fileMetadata, string outFile, Action<long?, long>? progressChanged = null)
        {
            return _plugin.DownloadFile(fileMetadata, outFile, progressChanged);
        }

        /// <summary>
        /// remoteId is filled by the wrapped call's own out parameter, so its value is whatever the
        /// plugin assigns.
        /// </summary>
        public Stream DownloadFileByName(string name, string outFile, out string remoteId, Action<long?, long>? progressChanged = null)
        {
            return _plugin.DownloadFileByName(name, outFile, out remoteId, progressChanged);
        }

        public string GetAssemblyName()
        {
            return _plugin.GetAssemblyName();
        }

        /// <summary>
        /// This method does not enumerate the sequence; it is passed back for the caller to
        /// iterate.
        /// </summary>
        public IAsyncEnumerable<ICloudStoragePlugin.CloudStorageFile> GetFileListing()
        {
            return _plugin.GetFileListing();
        }

        public string GetName()
        {
            return _plugin.GetName();
        }

        public bool GetPluginEnabledState()
        {
            return _plugin.GetPluginEnabledState();
        }

        public Task<string?> GetRemoteIdByName(string name)
        {
            return _plugin.GetRemoteIdByName(name);
        }

        public Task<List<ICloudStoragePlugin.BackupFolder>> GetStores(string userId)
        {
            return _plugin.GetStores(userId);
        }

        public Task<long> GetTotalSize()
        {
            return _plugin.GetTotalSize();
        }

        public Task<ICloudStoragePlugin.UserInfo> GetUserInfo()
        {
            return _plugin.GetUserInfo();
        }

        public string GetVersion()
        {
            return _plugin.GetVersion();
        }

        public Task<bool> InitializeStore(string userId, string storeName)
        {
            return _plugin.InitializeStore(userId, storeName);
        }

        public void Logout()
        {
            _plugin.Logout();
        }

        public Task RenameItem(string remoteId, string newName)
        {
            return _plugin.RenameItem(remoteId, newName);
        }

        public void SetStore(string storeId)
        {
            _plugin.SetStore(storeId);
        }

        /// <summary>
        /// The token-taking overload forwards to the plugin's matching token overload, so
        /// cancellation works only as far as the plugin honours the token.
        /// </summary>
        public Task UpdateFile(string filePath, string remoteId, CancellationToken token, Action<long> progressChanged = null)
        {
            return _plugin.UpdateFile(filePath, remoteId, token, progressChanged);
        }

        /// <summary>
        /// Without a token, the call goes to the plugin's tokenless overload rather than supplying
        /// a default token here.
        /// </summary>
        public Task UpdateFile(string filePath, string remoteId, Action<long> progressChanged = null)
        {
            return _plugin.UpdateFile(filePath, remoteId, progressChanged);
        }

        public Task UpdateFileByName(string filePath, string name, Action<long> progressChanged = null)
        {
            return _plugin.UpdateFileByName(filePath, name, progressChanged);
        }

        /// <summary>
        /// UploadFile splits the same way as UpdateFile: the token overload and the tokenless one
        /// each reach their counterpart, and the returned string is the plugin's result for the
        /// upload.
        /// </summary>
        public Task<string> UploadFile(string filePath, CancellationToken token, Action<long> progressChanged = null)
        {
            return _plugin.UploadFile(filePath, token, progressChanged);
        }

        public Task<string> UploadFile(string filePath, Action<long> progressChanged = null)
        {
            return _plugin.UploadFile(filePath, progressChanged);
        }
    }
}
