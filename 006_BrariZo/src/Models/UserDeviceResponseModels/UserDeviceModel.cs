/*
 * One device of the user: id, name, optional cloud email and sync flag.
 */
namespace BrariZo.Models.UserDeviceResponseModels
{
    public class UserDeviceModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string? CloudEmail { get; set; }
        public bool SafeSyncOn { get; set; }
    }
}
