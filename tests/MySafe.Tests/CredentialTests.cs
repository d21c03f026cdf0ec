/*
 * Tests the credential store and the pairing that reads the installer's vault. Plain, compressed
 * and shared values are written and read back through CredentialService and through the plugin's
 * CredentialManager. The tests also check that the device id persists, that auth removal keeps
 * other entries, and that pairing takes over a mySafe client from the vault. WriteInstallerVault
 * keeps a fresh random key under PELDAZO/KeyVault and writes the client list, encrypted with that
 * key, to svlt.peldazo. RemoveInstallerVault undoes both, and Dispose runs it after every test.
 * HostTests calls both helpers too, to seed the same vault.
 */
using System.Security.Cryptography;
using BrariZo.Crypto;
using BrariZo.Models;
using BrariZo.Services;
using CloudStoragePlugin;
using Xunit;
using Constants = BrariZo.Utils.Constants;

namespace MySafe.Tests;

/// <summary>
/// The jobs that keep secrets in the credential store (the advapi32 stand-in, in the test process's
/// temporary data folder). The PELDAZO/* names are fixed, so these tests run one at a time.
/// </summary>
[Collection("Credentials")]
public class CredentialTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own service object, but all
    /// of them reach the same store.
    /// </summary>
    private readonly CredentialService _credentials = new();
    /// <summary>
    /// The GUID suffix gives each test its own target, so values left by another test or an earlier
    /// run never collide with this one.
    /// </summary>
    private readonly string _key = "CredentialTests/" + Guid.NewGuid();
    private static string VaultPath => Path.Combine(Constants.INSTALLER_LOCAL_APP_DATA_PATH, "svlt.peldazo");

    /// <summary>
    /// File.Delete does not throw when the file is absent, so this cleanup also runs after tests
    /// that wrote no vault.
    /// </summary>
    public void Dispose() => RemoveInstallerVault();

    /// <summary>The installer's vault with these clients, under a new key in PELDAZO/KeyVault.</summary>
    internal static void WriteInstallerVault(params PairingClient[] clients)
    {
        // A 32-byte AES key. It is stored base64 through the compressed setter, so the vault
        // reader must fetch it the compressed way.
        var vaultKey = RandomNumberGenerator.GetBytes(32);
        new CredentialService().SetCompressedCredential("PELDAZO/KeyVault", Convert.ToBase64String(vaultKey));
        Directory.CreateDirectory(Constants.INSTALLER_LOCAL_APP_DATA_PATH);
        // The second argument is the GCM tag size in bytes; the reader must use the same size to
        // decrypt.
        using var aes = new AesGcm(vaultKey, 16);
        // The clients are serialized to UTF-8 JSON before encryption, so the reader gets back the
        // whole array, in the given order.
        File.WriteAllBytes(VaultPath, KeyShare.Encrypt(aes, System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(clients)));
    }

    internal static void RemoveInstallerVault()
    {
        new CredentialService().RemoveCredential("PELDAZO/KeyVault");
        File.Delete(VaultPath);
    }

    [Fact]
    public void DeviceId_IsCreatedOnce_AndKeptAcrossInstances()
    {
        // The first call creates the id and stores it under PELDAZO/deviceId.
        var id = new UserDeviceService(new HttpClient(), _credentials).GetOrCreateDeviceId();

        // A second service over the same CredentialService must return the stored id rather than
        // make a new one.
        Assert.Equal(id, new UserDeviceService(new HttpClient(), _credentials).GetOrCreateDeviceId());
        // With a new CredentialService as well, the id can only come from the store itself, not
        // from any object's memory.
        Assert.Equal(id, new UserDeviceService(new HttpClient(), new CredentialService()).GetOrCreateDeviceId());
        // The id is kept as its string form.
        Assert.Equal(id.ToString(), new CredentialService().GetCredential("PELDAZO/deviceId"));
    }

    [Fact]
    public void CredentialService_RoundTripsPlainCompressedAndSharedValues()
    {
        Assert.True(_credentials.SetCredential(_key, "plain value"));
        Assert.Equal("plain value", new CredentialService().GetCredential(_key));
        // A plain value is not valid compressed data, so the compressed getter yields null instead
        // of garbage.
        Assert.Null(_credentials.GetCompressedCredential(_key));

        // 50 repeats of a short JSON string with multi-byte characters (ß, €) give text that
        // compresses well and tests the UTF-8 round trip.
        var json = string.Concat(Enumerable.Repeat("{\"authKey1\":\"ß€\"}", 50));
        Assert.True(_credentials.SetCompressedCredential(_key, json));
        // Decompressing the raw stored value shows that SetCompressedCredential stores compressed
        // bytes under the same target.
        Assert.Equal(json, new CompressionService().DecompressData(CredentialManager.GetCredential(_key)!));
        Assert.Equal(json, _credentials.GetCompressedCredential(_key));
        // The plain getter also returns the decompressed text, so it reads values written either
        // way.
        Assert.Equal(json, _credentials.GetCredential(_key));

        // The shared setter overwrites the same target, and the plain getter reads it back.
        Assert.True(_credentials.SetSharedCredential(_key, "shared"));
        Assert.Equal("shared", _credentials.GetCredential(_key));

        Assert.True(_credentials.RemoveCredential(_key));
        Assert.Null(_credentials.GetCredential(_key));
    }

    [Fact]
    public void RemoveAuthCredentials_RemovesTokenAndKeys_KeepsTheRest()
    {
        // Two auth entries, the token and the l8p8sk keys, plus loginGuid, which must survive the
        // removal.
        _credentials.SetCredential("PELDAZO/authToken", "token");
        _credentials.SetCompressedCredential("PELDAZO/l8p8sk", "{}");
        _credentials.SetCredential("PELDAZO/loginGuid", _key);

        _credentials.RemoveAuthCredentials();

        Assert.Null(_credentials.GetCredential("PELDAZO/authToken"));
        Assert.Null(_credentials.GetCredential("PELDAZO/l8p8sk"));
        Assert.Equal(_key, _credentials.GetCredential("PELDAZO/loginGuid"));
        _credentials.RemoveAuthCredentials(); // nothing left to remove: no throw
    }

    [Fact]
    public void PluginCredentialManager_SetGetRemove_AndMissingTarget()
    {
        // Setting an existing target succeeds and replaces its value rather than failing.
        Assert.True(CredentialManager.SetCredential(_key, "first"));
        Assert.True(CredentialManager.SetCredential(_key, "second"));
        Assert.Equal("second", CredentialManager.GetCredential(_key));

        Assert.True(CredentialManager.RemoveCredential(_key));
        Assert.Null(CredentialManager.GetCredential(_key));
        // Removing a target that is already gone reports false rather than throwing.
        Assert.False(CredentialManager.RemoveCredential(_key));
    }

    /// <summary>
    /// CheckIfPairedWithInstaller only stores the client's private key bytes (a CNG ECCPRIVATE blob);
    /// importing it needs Windows CNG (CngKey.Import in KeyShare.SignSignature) and is not reached here.
    /// </summary>
    [Fact]
    public void InstallerVault_IsReadAsMySafeClient_AndPairingTakesItOver()
    {
        // CheckIfPairedWithInstaller refuses when a device id is already stored (see the last
        // assertion), so any id from another test is cleared first.
        _credentials.RemoveCredential("PELDAZO/deviceId");
        using var phoneEcdh = ECDiffieHellman.Create(KeyShare.Curve);
        using var phoneEcdsa = ECDsa.Create(KeyShare.Curve);
        using var clientEcdsa = ECDsa.Create(KeyShare.Curve);
        var client = clientEcdsa.ExportParameters(true);
        // The blob is the 4-byte header value, then the key length 32, each taken from
        // BitConverter, then X, Y and D of the client key.
        var blob = BitConverter.GetBytes(0x32534345).Concat(BitConverter.GetBytes(32))
            .Concat(client.Q.X!).Concat(client.Q.Y!).Concat(client.D!).ToArray();
        // The phone's public keys go in X9.63 form (see X963), and the client's private key is the
        // blob in base64.
        var mySafe = new PairingClient
        {
            Id = Guid.NewGuid().ToString(), Type = "mySafe", AuthenticationToken = "token" + Guid.NewGuid().ToString("N"),
            LocalNetworkConfig = new LocalNetworkConfig { Port = 4321 },
            Keys =
            {
                Phone = { Ecdh = { Public = X963(phoneEcdh.ExportParameters(false).Q) }, Ecdsa = { Public = X963(phoneEcdsa.ExportParameters(false).Q) } },
                Client = { Ecdsa = { Public = X963(client.Q), Private = Convert.ToBase64String(blob) } }
            }
        };
        // A non-mySafe client comes first, so the lookup has to pick the mySafe entry rather than
        // the first entry.
        WriteInstallerVault(new PairingClient { Id = "other", Type = "other" }, mySafe);

        // A fresh CredentialService reads PELDAZO/KeyVault back from the store.
        var external = new ExternalPairingService(new CredentialService());
        Assert.Equal(mySafe.Id, external.GetRequiredClientOrDefault()?.Id);

        var http = new HttpClient();
        // The null collaborators are never touched on this path; pairing from the vault needs only
        // credentials, session, HTTP, device and external pairing.
        var session = new SessionService(_credentials, null!, null!, external, null!);
        var pairing = new PairingService(_credentials, session, http, null!, null!,
            new UserDeviceService(http, _credentials), external, null!);
        Assert.True(pairing.CheckIfPairedWithInstaller());

        var s = session.Session;
        Assert.Equal((mySafe.Id, mySafe.AuthenticationToken, 4321), (s.DeviceId, s.AuthToken, s.LocalNetworkConfig!.Port));
        // The token becomes the Authorization header's scheme on the shared HttpClient, with no
        // parameter.
        Assert.Equal(mySafe.AuthenticationToken, http.DefaultRequestHeaders.Authorization!.Scheme);
        Assert.Equal(client.Q.X, s.EcdsaKey.Public.X);
        Assert.Equal(client.Q.Y, s.EcdsaKey.Public.Y);
        // The private key is kept as the raw blob bytes, not re-encoded.
        Assert.Equal(blob, s.EcdsaKey.Private);
        // The phone's ECDH key is converted from the X9.63 point to base64 SubjectPublicKeyInfo,
        // while its ECDSA key is kept as given.
        Assert.Equal(Convert.ToBase64String(phoneEcdh.ExportSubjectPublicKeyInfo()), s.PhoneEcdhPublicKey);
        Assert.Equal(mySafe.Keys.Phone.Ecdsa.Public, s.PhoneEcdsaPublicKey);
        // The vault client's id becomes this machine's stored device id, which blocks a second
        // takeover.
        Assert.Equal(mySafe.Id, _credentials.GetCredential("PELDAZO/deviceId"));
        // A stored device id means this machine is already paired: the vault is not taken again.
        Assert.False(pairing.CheckIfPairedWithInstaller());
    }

    /// <summary>
    /// X9.63 uncompressed point: a 0x04 byte, then X, then Y; for P-256 that is 1 + 32 + 32 = 65
    /// bytes.
    /// </summary>
    private static string X963(ECPoint q) => Convert.ToBase64String(new byte[] { 4 }.Concat(q.X!).Concat(q.Y!).ToArray());
}
