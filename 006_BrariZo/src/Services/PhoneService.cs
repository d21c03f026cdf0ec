/*
 * Fetches the secure-folder key from the paired phone and caches the last reply. A call without an
 * access request returns the cached key if one exists. An access request also gets the cached key
 * while the window set by SetNotificationTimeout is open. Otherwise it shows a waiting notice,
 * queues a signed Bluetooth request and sends the message through the message service, caching the
 * result. RemoveKeys empties the cache.
 */
using BrariZo.Crypto;
using BrariZo.Factories;
using BrariZo.Models;
using BrariZo.Models.ResponseModels;
using BrariZo.Models.RequestModels;
using System.Text;

namespace BrariZo.Services;

public class PhoneService : IPhoneService
{
    private readonly IMessageService _messageService;
    private readonly ISessionService _sessionService;
    private readonly INotificationService _notificationService;
    private readonly IIPCServerProtocol _ipcServerProtocol;

    /// <summary>
    /// Written and cleared by different callers; marked volatile so each read sees the latest
    /// write.
    /// </summary>
    private volatile GetSecureFolderKeyResponse? _keyResponse = null;
    private DateTime _unlockTime;
    private TimeSpan _notificationTimeout;
    private readonly ILocalizationFactory _localizationFactory;

    public PhoneService(IMessageService messageService, ISessionService sessionService, INotificationService notificationService, IIPCServerProtocol ipcServerProtocol, ILocalizationFactory localizationFactory)
    {
        _messageService = messageService;
        _sessionService = sessionService;
        _notificationService = notificationService;
        _ipcServerProtocol = ipcServerProtocol;
        _localizationFactory = localizationFactory;
    }

    public virtual async Task<GetSecureFolderKeyResponse> GetSecureFolderKey(bool withAccessRequest = false)
    {
        var request = new GetSecureFolderKeyRequest();
        return await SendMessage(request, withAccessRequest);
    }

    /// <summary>
    /// Shares the cache with the other overload, and the cache does not record which request
    /// produced it.
    /// </summary>
    public virtual async Task<GetSecureFolderKeyResponse> GetSecureFolderKey(RequestModel request, bool withAccessRequest = false)
    {
        return await SendMessage(request, withAccessRequest);
    }

    public void RemoveKeys()
    {
        _keyResponse = null;
    }

    public void SetNotificationTimeout(TimeSpan notificationTimeout)
    {
        // Opens a window from now during which even an access request is answered from the cache.
        _unlockTime = DateTime.Now;
        _notificationTimeout = notificationTimeout;
    }

    private async Task<GetSecureFolderKeyResponse> SendMessage(RequestModel request, bool withAccessRequest)
    {
        // Without an access request, any cached key is returned and the phone is not contacted.
        // The field is read once, so a RemoveKeys on another thread cannot turn the key into null.
        var keyResponse = _keyResponse;
        if (!withAccessRequest && keyResponse != null)
            return keyResponse;

        // Example: with a 30-second timeout set at 10:00:00, an access request at 10:00:20 gives
        // 20 < 30 and gets the cached key, while one at 10:00:40 asks the phone again. If no
        // timeout was set, the timeout is zero and the test always fails.
        if ((DateTime.Now - _unlockTime).TotalSeconds < _notificationTimeout.TotalSeconds && keyResponse != null)
            return keyResponse;

        if (withAccessRequest)
            _notificationService.Info(_localizationFactory.GetWaitingForResponseFromMobileInfoMessage());

        var session = _sessionService.Session;
        Guid transaction = Guid.NewGuid();
        string guidString = transaction.ToString();
        string deviceId = session.DeviceId;
        byte[] deviceIdBytes = Encoding.UTF8.GetBytes(deviceId);
        byte[] transactionBytes = Encoding.UTF8.GetBytes(guidString);

        // The signed bytes are the UTF-8 device id followed directly by the 36-character
        // transaction string, with no separator.
        byte[] ipcMessage = new byte[deviceIdBytes.Length + transactionBytes.Length];
        Array.Copy(deviceIdBytes, ipcMessage, deviceIdBytes.Length);
        Array.Copy(transactionBytes, 0, ipcMessage, deviceIdBytes.Length, transactionBytes.Length);

        // An access request is also offered to the phone over Bluetooth, signed so the phone can
        // tell it comes from this device. It is not awaited: the message below is sent either way.
        if (withAccessRequest)
            _ = _ipcServerProtocol.EnqueueBleRequest(new BleRequest
            {
                Device = deviceId,
                Transaction = guidString,
                Signature = KeyShare.SignSignature(ipcMessage, session.EcdsaKey.Private)
            });

        // Only a successful reply replaces the cache; if the message service throws, the previous
        // key stays.
        _keyResponse = keyResponse = await _messageService.SendMessage<GetSecureFolderKeyResponse, RequestModel>(request, transaction, withAccessRequest);

        return keyResponse;
    }
}
