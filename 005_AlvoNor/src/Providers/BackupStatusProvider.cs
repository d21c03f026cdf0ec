/*
 * Reports backup as available exactly when the cloud storage provider currently holds an
 * initialized plugin proxy, so the answer changes as plugins are initialized or disabled.
 */
using BrariZo.Providers;


namespace AlvoNor.Providers
{
    class BackupStatusProvider : IBackupStatusProvider
    {
        private readonly ICloudStoragePluginProvider _cloudStoragePluginProvider;

        public BackupStatusProvider(ICloudStoragePluginProvider cloudStoragePluginProvider)
        {
            _cloudStoragePluginProvider = cloudStoragePluginProvider;
        }

        public bool GetBackupStatus()
        {
            return _cloudStoragePluginProvider.GetInitializedPlugin() != null;
        }
    }
}
