/*
 * Manages pairing this device with a phone and the credential checks that decide whether it is
 * still paired. InitPairing creates a pairing session with a fresh ECDSA key pair and symmetric
 * key, and FinalizePairing must follow it. FinalizePairing decrypts the phone's pairing payload
 * with that symmetric key and installs the resulting Session and the auth header on the
 * HttpClient. Pairing can instead be taken from an external installer client, and CheckIfPaired
 * clears state through Logout whenever any check fails.
 */
using BrariZo.Crypto;
using BrariZo.Extensions;
using BrariZo.Models;
using BrariZo.Utils;
using BrariZo.WebServices.ResponseModels;
using Newtonsoft.Json;
using System.IO;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;

namespace BrariZo.Services;

public sealed class PairingService : IPairingService
{
    /// <summary>
    /// Set by InitPairing and read by FinalizePairing; it is null until InitPairing has run.
    /// </summary>
    private PairingSession? _pairingSession;
    private readonly ICredentialService _credentialService;
    private readonly ISessionService _sessionService;
    private readonly IBackupService _backupService;
    private readonly IUserService _userService;
    private readonly IUserDeviceService _userDeviceService;
    private readonly IExternalPairingService _externalPairingService;
    private readonly ILocalServer _localServer;
    private HttpClient _httpClient;
    public PairingService(ICredentialService credentialService, ISessionService sessionService, HttpClient httpClient, IBackupService backupService, IUserService userService, IUserDeviceService userDeviceService, IExternalPairingService externalPairingService, ILocalServer localServer)
    {
        _credentialService = credentialService;
        _sessionService = sessionService;
        _httpClient = httpClient;
        _backupService = backupService;
        _userService = userService;
        _userDeviceService = userDeviceService;
        _externalPairingService = externalPairingService;
        _localServer = localServer;
    }

    public PairingSession InitPairing()
    {
        var loginGuid = HexId.GenerateHexId();
        string deviceId = _userDeviceService.GetOrCreateDeviceId().ToString();
        var ecdsaKeyPair = KeyShare.GenerateECDSAKeyPair();
        byte[] sessionKey = KeyShare.GenerateSymmetricKey();
        string deviceModel = "MySafe%20on%20Windows";
        _pairingSession = new PairingSession(loginGuid, deviceId, deviceModel, ecdsaKeyPair, sessionKey);

        return _pairingSession;
    }

    public void FinalizePairing(PairingResponse response)
    {
        byte[] decodedPairingPayload = Convert.FromBase64String(response.PairingPayload);
        using var aes = new AesGcm(_pairingSession.SessionKey);
        // The pairing payload is decrypted with the symmetric key from InitPairing, passing null
        // where message decryption passes the phone's ECDSA public key.
        byte[] decryptedPayload = KeyShare.Decrypt(aes, decodedPairingPayload, null);
        string payloadAsString = Encoding.UTF8.GetString(decryptedPayload);
        var pairingPayload = JsonConvert.DeserializeObject<PairingPayload>(payloadAsString);

        // Decode the received key
        byte[] ecdhKey = Convert.FromBase64String(pairingPayload.EcdhPublicKey);

        // Convert the key from X963 to X509
        byte[] x509Bytes = ecdhKey.FromX963ToX509();

        // Encode the X509 key to Base64 string
        string x509Base64 = Convert.ToBase64String(x509Bytes);

        // Use the phoneEcdsaPublikKey as it is
        string phoneEcdsaPublicKey = pairingPayload.EcdsaPublicKey;
        // Later requests made through this HttpClient carry the phone-issued token as their
        // Authorization header.
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(response.AuthenticationToken);
        _sessionService.Session = new Session
        {
            AuthToken = response.AuthenticationToken,
            DeviceId = _pairingSession.DeviceId,
            EcdsaKey = _pairingSession.EcdsaKey,
            PhoneEcdhPublicKey = x509Base64,
            PhoneEcdsaPublicKey = phoneEcdsaPublicKey,
            LocalNetworkConfig = pairingPayload.LocalNetworkConfig
        };
    }

    private bool CheckInstallerVault()
    {
        // A stored device id means this device already has its own pairing, so installer data is
        // not used.
        string? deviceId = _credentialService.GetCredential("PELDAZO/deviceId");
        if (deviceId != null)
            return false;

        var client = _externalPairingService.GetRequiredClientOrDefault();
        if (client == null)
            return false;

        if (CheckIfCurrentDeviceIdIsValid(client.Id))
            return false;

        // The phone's ECDH key arrives in X9.63 form and is stored as X.509 base64, matching what
        // FinalizePairing stores; the ECDSA key is kept as received.
        string ecdhBase64 = Convert.ToBase64String(Convert.FromBase64String(client.Keys.Phone.Ecdh.Public).FromX963ToX509());
        string ecdsaBase64 = client.Keys.Phone.Ecdsa.Public;
        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(client.AuthenticationToken);

        // Storing the client's id as the device id makes later calls return false at the first
        // check, so installer data is applied only once.
        _credentialService.SetCredential("PELDAZO/deviceId", client.Id);
        _sessionService.Session = new Session
        {
            DeviceId = client.Id,
            AuthToken = client.AuthenticationToken,
            EcdsaKey = new ECDsaKeyPair
            {
                Public = Convert.FromBase64String(client.Keys.Client.Ecdsa.Public).FromX963(),
                Private = Convert.FromBase64String(client.Keys.Client.Ecdsa.Private)
            },
            PhoneEcdhPublicKey = ecdhBase64,
            PhoneEcdsaPublicKey = ecdsaBase64,
            LocalNetworkConfig = client.LocalNetworkConfig
        };

        return true;
    }

    private bool CheckIfCurrentDeviceIdIsValid(string clientId)
    {
        string? deviceId = _credentialService.GetCredential("PELDAZO/deviceId");

        // Returns true only when a stored device id differs from clientId and a directory named
        // after that id exists somewhere below the app data path. The loop returns on the first
        // match, and enumeration errors are printed and give false.
        if (deviceId != null && Directory.Exists(Constants.LOCAL_APP_DATA_PATH) && deviceId != clientId)
        {
            try
            {
                foreach (string directory in Directory.EnumerateDirectories(Constants.LOCAL_APP_DATA_PATH, deviceId, SearchOption.AllDirectories))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred: {ex.Message}");
            }
        }

        return false;
    }

    public bool CheckIfPairedWithInstaller()
    {
        return CheckInstallerVault();
    }

    public bool CheckIfPaired()
    {
        // The checks run in order and stop at the first failure. Only a login-guid hash mismatch
        // clears every credential, and any failure ends in Logout.
        bool isPaired = true;

        if (_credentialService.GetCredential("PELDAZO/authToken") == null)
        {
            isPaired = false;
        }
        else if (!CheckIfLoginGuidHashExists())
        {
            _credentialService.RemoveAllCredentials();
            isPaired = false;
        }
        else if (_credentialService.GetCredential("PELDAZO/l8p8sk") == null)
        {
            isPaired = false;
        }
        else if (_credentialService.GetCredential("PELDAZO/deviceId") == null)
        {
            isPaired = false;
        }

        if (!isPaired)
        {
            Logout();
        }

        return isPaired;
    }

    private bool CheckIfLoginGuidHashExists()
    {
        string filePath = Constants.LOGIN_GUID_PATH;

        // The file holds the raw SHA-256 of the stored loginGuid credential; a missing file means
        // the device is not paired.
        if (File.Exists(filePath) && CompareHashes(filePath, _credentialService.GetCredential("PELDAZO/loginGuid")))
        {
            return true;
        }

        return false;
    }

    private bool CompareHashes(string filePath, string str)
    {
        try
        {
            byte[] storedHash = File.ReadAllBytes(filePath);

            byte[] currentHash;
            using (SHA256 sha256 = SHA256.Create())
            {
                // A null loginGuid credential makes GetBytes throw, and the catch turns that into
                // false, as it does any read error.
                byte[] strBytes = Encoding.UTF8.GetBytes(str);
                currentHash = sha256.ComputeHash(strBytes);
            }

            // The comparison is byte for byte, so a file of any length other than 32 bytes never
            // matches.
            return storedHash.SequenceEqual(currentHash);
        }
        catch
        {
            return false;
        }
    }

    public void Logout()
    {
        // Pending backup tasks are cancelled before credentials are removed, the user is logged
        // out and the local server is stopped.
        _backupService.CancelAllTasks();
        _credentialService.RemoveAuthCredentials();
        _userService.Logout();
        _localServer.StopAsync();
    }
}
