/*
 * A user's devices with the device limit; Devices starts empty, not null.
 */
namespace BrariZo.Models.UserDeviceResponseModels
{
    public class UserDeviceListModel
    {
        public UserDeviceModel[] Devices { get; set; } = Array.Empty<UserDeviceModel>();
        public int DeviceLimit { get; set; }
    }
}
