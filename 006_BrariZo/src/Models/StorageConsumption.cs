/*
 * Storage use as a size beside a capacity, both longs.
 */
namespace BrariZo.Models
{
    public class StorageConsumption
    {
        public long Size { get; set; }
        public long Capacity { get; set; }
    }
}
