/*
 * Sends an encrypted, signed request to the paired phone and returns its decrypted, verified
 * reply. Each call derives a fresh AES-GCM key from a new ephemeral ECDH key pair and the phone's
 * stored ECDH public key. It encrypts the JSON request with that key, signs the ciphertext with
 * the device's ECDSA key, and sends the message through the local server when it is connected or
 * can be started, otherwise over HTTP. The reply's signature is checked against the phone's ECDSA
 * key before the same AES-GCM key decrypts it, so that key stays alive until the method returns.
 */
using BrariZo.Crypto;
using BrariZo.Exceptions;
using BrariZo.Extensions;
using BrariZo.Models;
using BrariZo.Models.ResponseModels;
using BrariZo.Models.RequestModels;
using BrariZo.WebServices;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;

namespace BrariZo.Services;

public class MessageService : IMessageService
{
    private readonly HttpClient _httpClient;
    private readonly ISessionService _sessionService;
    private readonly ILocalServer _localServer;

    public MessageService(HttpClient httpClient, ISessionService sessionService, ILocalServer localServer)
    {
        _httpClient = httpClient;
        _sessionService = sessionService;
        _localServer = localServer;
    }

    public async Task<TResponseModel> SendMessage<TResponseModel, TRequestModel>(TRequestModel request, Guid transaction, bool ble)
        where TResponseModel : ResponseModel where TRequestModel : RequestModel
    {
        var session = _sessionService.Session;
        (AesGcm sessionKey, string ecdhPublicKeyBase64) = PrepareSessionAndEcdhPublicKeys(session);
        // Disposal is deferred to the end of the method because the reply is decrypted with this
        // same key.
        using var _ = sessionKey;
        string json = JsonConvert.SerializeObject(request);
        byte[] data = Encoding.UTF8.GetBytes(json);
        // Encrypt is given the device's own ECDSA public key, and Decrypt below is given the
        // phone's, so each direction passes its sender's key.
        byte[] ciphertext = KeyShare.Encrypt(sessionKey, data, session.EcdsaKey.Public.ToX963());
        string signature = KeyShare.SignSignature(ciphertext, session.EcdsaKey.Private);
        string payload = Convert.ToBase64String(ciphertext);
        var phoneMessage = new PhoneMessage()
        {
            DeviceId = session.DeviceId,
            BLE = ble,
            PublickKey = ecdhPublicKeyBase64,
            Payload = payload,
            Signature = signature,
            Transaction = transaction.ToString(),
            Version = "1.1"
        };

        Task<PhoneResponse> postRequest;
        if (_localServer.IsConnected)
        {
            postRequest = _localServer.SendMessageAsync(phoneMessage);
        }
        else
        {
            // When not connected, one attempt is made to start the local server with the session's
            // network config before falling back to HTTP.
            await _localServer.StartAsync(_sessionService.Session.LocalNetworkConfig);

            if (_localServer.IsConnected)
            {
                postRequest = _localServer.SendMessageAsync(phoneMessage);
            }
            else
            {
                postRequest = SendRemoteRequest(phoneMessage);
            }
        }

        var phoneResponse = await postRequest;
        // A local-network reply without a payload counts as no answer, and the same message, with
        // the same transaction, is sent again over HTTP.
        if (phoneResponse != null && phoneResponse.IsLocalNetworkResponse && phoneResponse.Payload == null)
        {
            postRequest = SendRemoteRequest(phoneMessage);
            phoneResponse = await postRequest;
        }

        if (phoneResponse == null)
            throw new Exception();

        // Verification throws before any decryption if the phone's signature over the ciphertext
        // does not match.
        byte[] cipherTextBytes = GetVerifiedPhoneCipherText(session, phoneResponse);
        byte[] verificationKey = Convert.FromBase64String(session.PhoneEcdsaPublicKey);
        byte[] decryptedContent = KeyShare.Decrypt(sessionKey, cipherTextBytes, verificationKey);
        var phoneResponseData = JsonConvert.DeserializeObject<TResponseModel>(Encoding.UTF8.GetString(decryptedContent));

        // A reply whose Type is "ErrorResponse" is turned into an exception rather than returned
        // to the caller.
        if (phoneResponseData == null || phoneResponseData.Type == "ErrorResponse")
            throw new Exception();

        return phoneResponseData;
    }

    private async Task<PhoneResponse> SendRemoteRequest(PhoneMessage phoneMessage)
    {
        var postRequest = _httpClient.PostRequest<PhoneResponse, PhoneMessage>(RestAPIConstants.message, phoneMessage);
        // The POST is raced against a completion source registered with the local server under the
        // transaction string, so whichever of the two finishes first supplies the reply.
        var tcs = new TaskCompletionSource<PhoneResponse>();
        _localServer.AddTask(phoneMessage.Transaction, tcs);

        Task<PhoneResponse> task = await Task.WhenAny(tcs.Task, postRequest);
        // The registration is dropped as soon as either side finishes, so a later answer for this
        // transaction finds no waiting source.
        _localServer.RemoveTask(phoneMessage.Transaction);

        if (!task.IsCompleted)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            _ = task.WaitAsync(cancellationTokenSource.Token);
            cancellationTokenSource.Cancel();
        }

        return await task;
    }

    private Tuple<AesGcm, string> PrepareSessionAndEcdhPublicKeys(Session session)
    {
        using var ecdhKeyPair = KeyShare.GenerateKeyPair();
        // ExportParameters(false) exports only the public point, which is encoded in X9.63 form
        // for the message.
        string publicKeyBase64 = Convert.ToBase64String(ecdhKeyPair.ExportParameters(false).Q.ToX963());
        ECDiffieHellmanPublicKey importedPublicKey = KeyShare.ImportPublicKey(Convert.FromBase64String(session.PhoneEcdhPublicKey));
        var salt = new byte[KeyShare.SALT_LENGTH_BYTES];
        return new Tuple<AesGcm, string>(KeyShare.DeriveKey(ecdhKeyPair, importedPublicKey, salt), publicKeyBase64);
    }

    private byte[] GetVerifiedPhoneCipherText(Session session, PhoneResponse response)
    {
        using var dsa = new ECDsaCng(KeyShare.Curve);
        dsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(session.PhoneEcdsaPublicKey).FromX963ToX509(), out _);
        byte[] encryptedContent = Convert.FromBase64String(response.Payload);
        byte[] signature = Convert.FromBase64String(response.Signature);
        bool isValid = dsa.VerifyData(encryptedContent, signature);

        if (!isValid)
            throw new Exception("Invalid phone signature");

        return encryptedContent;
    }
}
