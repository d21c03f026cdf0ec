/*
 * A plain holder of three strings describing a cloud storage plugin.
 */
namespace BrariZo.Models
{
    public class CloudStoragePluginModel
    {
        public string Name { get; set; }
        public string ImageUri { get; set; }
        public string PluginName { get; set; }
    }
}
