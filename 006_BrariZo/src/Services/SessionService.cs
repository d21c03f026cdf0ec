/*
 * Persists and restores the signed-in session through the credential service. The auth token and
 * device id are stored as plain credentials. The ECDSA key pair, the phone's two public keys and
 * the optional local network config are packed into one JSON dictionary inside a compressed
 * credential. SaveSessionAsync initializes the user and makes sure the store directory exists
 * before it calls SaveSession. LoadSession and SaveSession both start the local server when a
 * network config is present. Saving also writes a SHA-256 hash of a fresh login GUID to a file and
 * keeps the GUID itself as a credential.
 */
using BrariZo.Crypto;
using BrariZo.Device;
using BrariZo.Models;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text;

namespace BrariZo.Services;

public class SessionService : ISessionService
{
    public Session Session { get; set; }
    private readonly ICredentialService _credentialService;
    private readonly IFileService _fileService;
    private readonly IUserService _userService;
    private readonly IExternalPairingService _externalPairingService;
    private readonly ILocalServer _localServer;

    public SessionService(
        ICredentialService credentialService, IFileService fileService, IUserService userService, IExternalPairingService externalPairingService, ILocalServer localServer)
    {
        _credentialService = credentialService;
        _fileService = fileService;
        _userService = userService;
        _externalPairingService = externalPairingService;
        _localServer = localServer;
    }

    /// <summary>
    /// Replaces any existing Session object. The keys authKey1, authKey2 and authKey3 must be
    /// present in the stored dictionary, because the indexer throws KeyNotFoundException if one is
    /// missing.
    /// </summary>
    public void LoadSession()
    {
        Session = new Session();
        Session.AuthToken = _credentialService.GetCredential("PELDAZO/authToken");
        Session.DeviceId = _credentialService.GetCredential("PELDAZO/deviceId");

        var authDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(_credentialService.GetCompressedCredential("PELDAZO/l8p8sk"));
        Session.PhoneEcdsaPublicKey = authDict["authKey2"];
        Session.PhoneEcdhPublicKey = authDict["authKey3"];
        Session.EcdsaKey = JsonConvert.DeserializeObject<ECDsaKeyPair>(authDict["authKey1"])!;
        // SaveSession always writes this key. A null config is serialized as the JSON text null,
        // which deserializes back to null, so the server is not started.
        if (authDict.TryGetValue("PELDAZO/lnConfig", out string lnConfig))
        {
            Session.LocalNetworkConfig = JsonConvert.DeserializeObject<LocalNetworkConfig>(lnConfig);
            if (Session.LocalNetworkConfig != null)
            {
                _localServer.StartAsync(Session.LocalNetworkConfig);
            }
        }
    }

    public void SaveSession()
    {
        // A new GUID is made on every save: its hash goes to the file and the raw value goes to
        // the credential store.
        var loginGuid = Guid.NewGuid().ToString();
        HashStringAndStoreIntoFile(loginGuid, Constants.LOGIN_GUID_PATH);
        _credentialService.SetCredential("PELDAZO/loginGuid", loginGuid);

        _credentialService.SetCredential("PELDAZO/authToken", Session.AuthToken);
        _credentialService.SetCredential("PELDAZO/deviceId", Session.DeviceId);

        var compositeDict = new Dictionary<string, string>
        {
            {"authKey1", JsonConvert.SerializeObject(Session.EcdsaKey) },
            {"authKey3", Session.PhoneEcdhPublicKey },
            {"authKey2", Session.PhoneEcdsaPublicKey },
            {"PELDAZO/lnConfig", JsonConvert.SerializeObject(Session.LocalNetworkConfig) },
        };
        _credentialService.SetCompressedCredential("PELDAZO/l8p8sk",
            JsonConvert.SerializeObject(compositeDict)
            );

        if (Session.LocalNetworkConfig != null)
        {
            _localServer.StartAsync(Session.LocalNetworkConfig);
        }

        if (_externalPairingService.GetRequiredClientOrDefault() != null)
        {
            _externalPairingService.RemoveClientIfExists();
        }
    }

    public async Task SaveSessionAsync()
    {
        await _userService.InitializeUser();
        if (!Directory.Exists(_fileService.GetStorePath()))
        {
            Directory.CreateDirectory(_fileService.GetStorePath());
        }

        SaveSession();
    }

    private void HashStringAndStoreIntoFile(string str, string filePath)
    {
        var bytes = Encoding.UTF8.GetBytes(str);
        // SHA-256 yields 32 bytes, and WriteAllBytes replaces any earlier content of the file.
        var hash = SHA256.HashData(bytes);

        File.WriteAllBytes(filePath, hash);
    }
}
