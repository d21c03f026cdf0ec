/*
 * Manages the user's registered devices through REST calls on the injected HttpClient and keeps
 * this device's own id in the credential store. The cloud-email update first reads the device list
 * to reuse the device's listed name, then sends a PUT for that one device. A bool event lets
 * callers report when the device list is being refreshed.
 */
using System;
using System.Threading.Tasks;
using BrariZo.Models;
using BrariZo.WebServices;
using BrariZo.Models.UserDeviceResponseModels;

namespace BrariZo.Services;

public class UserDeviceService : IUserDeviceService
{
    public event Action<bool>? UpdatingUserDevicesStarted;
    private readonly System.Net.Http.HttpClient _httpClient;
    private readonly ICredentialService _credentialService;

    public UserDeviceService(System.Net.Http.HttpClient httpClient, ICredentialService credentialService)
    {
        _httpClient = httpClient;
        _credentialService = credentialService;
    }

    /// <summary>
    /// The id is created once and persisted under the same credential key that SessionService reads
    /// and writes. Guid.Parse throws if the stored value is not a valid GUID.
    /// </summary>
    public Guid GetOrCreateDeviceId()
    {

        var deviceId = _credentialService.GetCredential("PELDAZO/deviceId");
        Guid guid;
        if (deviceId == null)
        {
            guid = Guid.NewGuid();
            deviceId = guid.ToString();
            _credentialService.SetCredential("PELDAZO/deviceId", deviceId);
        }
        else
        {
            guid = Guid.Parse(deviceId);
        }
        return guid;
    }

    public async Task AddUserDevice(UserDeviceModel userDeviceRequest)
    {
        await _httpClient.PostRequest(RestAPIConstants.userDevices, userDeviceRequest);
    }

    public async Task<UserDeviceListModel> GetUserDevices()
    {
        return await _httpClient.GetRequest<UserDeviceListModel>(RestAPIConstants.userDevices);
    }

    public async Task RemoveUserDevice(Guid deviceId)
    {
        await _httpClient.DeleteRequest($"{RestAPIConstants.userDevices}/{deviceId}");
    }

    public async Task UpdateUserDevice(UserDeviceModel userDeviceRequest, Guid deviceId)
    {
        await _httpClient.PutRequest($"{RestAPIConstants.userDevices}/{deviceId}", userDeviceRequest);
    }

    /// <summary>
    /// Targets this device, creating and storing its id first if none exists yet.
    /// </summary>
    public async Task UpdateUserDeviceCloudEmail(string email)
    {
        await UpdateUserDeviceCloudEmail(email, GetOrCreateDeviceId());
    }

    /// <summary>
    /// The body carries deviceId and the name that device is listed under, so only its cloud email
    /// changes.
    /// </summary>
    public async Task UpdateUserDeviceCloudEmail(string email, Guid deviceId)
    {
        // First throws InvalidOperationException when no listed device has this id, so no update
        // is sent.
        var device = (await GetUserDevices()).Devices.First(d => d.Id == deviceId);
        var userDeviceRequest = new UserDeviceModel { Id = deviceId, Name = device.Name, CloudEmail = email };
        await UpdateUserDevice(userDeviceRequest, deviceId);
    }

    public void SetUpdatingDeviceListState(bool updating)
    {
        // With no subscribers, the null-conditional call does nothing.
        UpdatingUserDevicesStarted?.Invoke(updating);
    }
}
