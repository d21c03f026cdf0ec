/*
 * Extends the generic plugin provider for cloud storage plugin proxies, adding listings of plugins
 * and storages and an asynchronous authorization step.
 */
using CloudStoragePlugin;
using BrariZo.Models;
using BrariZo.Plugins;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrariZo.Providers
{
    public interface ICloudStoragePluginProvider : IPluginProvider<ICloudStoragePluginProxy>
    {
        ICloudStoragePluginProxy GetInitializedPlugin();

        List<CloudStoragePluginModel> GetCloudStoragePlugins();

        Task<List<ICloudStoragePlugin.BackupFolder>> GetStorages();

        Task AuthorizePlugin();
    }
}
