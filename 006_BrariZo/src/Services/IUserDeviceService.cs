using System;
using System.Threading.Tasks;
using BrariZo.Models.UserDeviceResponseModels;

namespace BrariZo.Services;

public interface IUserDeviceService
{
    /// <summary>
    /// Triggered when updating user devices state is changed.
    /// </summary>
    event Action<bool> UpdatingUserDevicesStarted;

    /// <summary>
    /// Sets the updating user device list state and triggers the <see cref="UpdatingUserDevicesStarted"/> event.
    /// </summary>
    /// <param name="updating">States if the application is updating the user device list or not.</param>
    void SetUpdatingDeviceListState(bool updating);

    /// <summary>
    /// Gets the user device list.
    /// </summary>
    /// <returns>List of user devices.</returns>
    Task<UserDeviceListModel> GetUserDevices();

    /// <summary>
    /// Add new user device to list.
    /// </summary>
    /// <param name="model">Device that is being added.</param>
    Task AddUserDevice(UserDeviceModel model);

    /// <summary>
    /// Removes user device from list.
    /// </summary>
    /// <param name="deviceId">Id of device that is being removed.</param>
    Task RemoveUserDevice(Guid deviceId);

    /// <summary>
    /// Updates user device with new information.
    /// </summary>
    /// <param name="model">New user device information.</param>
    Task UpdateUserDevice(UserDeviceModel model, Guid deviceId);

    /// <summary>
    /// Gets existing device id from settings or creates new id for this device.
    /// </summary>
    /// <returns>Either existing or new id of this device.</returns>
    Guid GetOrCreateDeviceId();

    /// <summary>
    /// Updates this device's cloud storage email on server and on local settings.
    /// </summary>
    Task UpdateUserDeviceCloudEmail(string email);
    /// <summary>
    /// Overload that targets a given device id instead of this device.
    /// </summary>
    Task UpdateUserDeviceCloudEmail(string email, Guid deviceId);
}
