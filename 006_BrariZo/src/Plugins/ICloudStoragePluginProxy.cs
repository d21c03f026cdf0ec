using CloudStoragePlugin;

namespace BrariZo.Plugins
{
    /// <summary>
    /// The plugin as the app holds it, behind CloudStoragePluginProxy.
    /// </summary>
    public interface ICloudStoragePluginProxy : ICloudStoragePlugin
    {
    }
}
