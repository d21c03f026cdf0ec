/*
 * Starts the backend once per test class, then pairs a new user for each test by posting the
 * phone's reply and runs the client services against it over HTTP. BackendFixture launches the
 * backend as a child process, reads its listening address from standard output and kills it on
 * dispose. Each test builds its services with a bearer-less Authorization header holding the token
 * from its pairing reply. The tests share credential storage through CredentialService, so they
 * join the "Credentials" collection and never run alongside other tests in it.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BrariZo.Crypto;
using BrariZo.Extensions;
using BrariZo.Models;
using BrariZo.Models.UserDeviceResponseModels;
using BrariZo.Services;
using BrariZo.Utils;
using BrariZo.WebServices;
using Newtonsoft.Json;
using Xunit;
using static MySafe.Tests.Fakes;

namespace MySafe.Tests;

/// <summary>
/// The backend stand-in (stubs/Backend), started once as its own process on a free loopback port.
/// </summary>
public sealed class BackendFixture : IDisposable
{
    /// <summary>
    /// 3L &lt;&lt; 30 is 3 × 2^30 = 3,221,225,472 bytes, passed to the backend as its storage
    /// capacity.
    /// </summary>
    public const long Capacity = 3L << 30;
    private readonly Process _process;
    public string Address { get; }

    public BackendFixture()
    {
        var backend = Path.Combine(AppContext.BaseDirectory, "Backend.dll");
        // Port 0 lets the OS choose a free port. The one-second pairing wait keeps the
        // unanswered-pairing test short. UseShellExecute must be false for standard output to be
        // redirected.
        _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{backend}\" --urls http://127.0.0.1:0 --PairingWaitSeconds 1 --StorageCapacity {Capacity}")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false
        })!;
        string? line;
        // Skips startup lines until the one announcing the address. If the process exits first,
        // line is null and the slice below throws, so the fixture fails to build.
        while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("Now listening on: "))
        {
        }
        Address = line![(line.IndexOf("http", StringComparison.Ordinal))..].Trim();
        // Drains the rest of the output in the background, so the child never blocks writing to a
        // full pipe.
        _process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
    }

    public void Dispose()
    {
        _process.Kill();
        _process.Dispose();
    }
}

/// <summary>
/// 006's web services against the stand-in. Each test pairs a new user, as the phone would. They
/// store PELDAZO/* credentials, so they run with the credential tests.
/// </summary>
[Collection("Credentials")]
public class BackendTests(BackendFixture backend) : IClassFixture<BackendFixture>
{
    /// <summary>
    /// Reads and writes the shared credential store, which is why this class sits in the
    /// credentials collection.
    /// </summary>
    private readonly CredentialService _credentials = new();

    /// <summary>Posts the phone's pairing reply for a nonce; returns the reply the backend registered.</summary>
    private async Task<(string Token, Guid UserId)> PostPairingReply(string nonce, string payload = "")
    {
        // This client has no Authorization header, like a phone answering a QR code. A non-success
        // reply throws HttpRequestException through EnsureSuccessStatusCode.
        using var phone = new HttpClient { BaseAddress = new Uri(backend.Address) };
        var reply = await phone.PostAsJsonAsync($"/api/pairing/{nonce}", new { PairingPayload = payload });
        var json = await reply.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<JsonElement>();
        return (json.GetProperty("AuthenticationToken").GetString()!, json.GetProperty("UserId").GetGuid());
    }

    private HttpClient Client(string token)
    {
        var client = new HttpClient { BaseAddress = new Uri(backend.Address) };
        // With only a scheme given, the header value is the raw token, e.g. "Authorization:
        // 3f9a…", with no "Bearer" prefix.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(token);
        return client;
    }

    [Fact]
    public async Task InitializeUser_FetchesAndStoresTheTokensUserId()
    {
        var (token, userId) = await PostPairingReply(HexId.GenerateHexId());
        var users = new UserService(Client(token), _credentials);

        // Both getters must give back the id the backend returned with the token: once as a Guid,
        // once as its string form.
        await users.InitializeUser(refresh: true);

        Assert.Equal(userId, users.GetUserId());
        Assert.Equal(userId.ToString(), users.GetLocalUserId());
    }

    [Fact]
    public async Task UserDevices_AddUpdateAndLimit()
    {
        var devices = new UserDeviceService(Client((await PostPairingReply(HexId.GenerateHexId())).Token), _credentials);
        // The limit comes from the backend's own listing, so the test fills exactly that many
        // slots.
        int limit = (await devices.GetUserDevices()).DeviceLimit;
        var ids = Enumerable.Range(0, limit).Select(_ => Guid.NewGuid()).ToList();
        foreach (var id in ids)
            await devices.AddUserDevice(new UserDeviceModel { Id = id, Name = "PC " + id });

        // Any device past the limit is refused with 409 Conflict, which reaches the caller as the
        // exception's StatusCode.
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => devices.AddUserDevice(new UserDeviceModel { Id = Guid.NewGuid(), Name = "one too many" }));
        Assert.Equal(HttpStatusCode.Conflict, refused.StatusCode);

        // Setting the cloud email on one device must turn SafeSyncOn on for that device only,
        // checked by the Single below.
        await devices.UpdateUserDeviceCloudEmail("me@example.org", ids[0]);

        var list = await devices.GetUserDevices();
        // The listing must keep insertion order, since the ids are compared as a sequence.
        Assert.Equal(ids, list.Devices.Select(d => d.Id));
        var synced = Assert.Single(list.Devices, d => d.SafeSyncOn);
        Assert.Equal((ids[0], "PC " + ids[0], "me@example.org"), (synced.Id, synced.Name, synced.CloudEmail));
    }

    [Fact]
    public async Task UnknownToken_ReachesTheCallerAs401()
    {
        // The token was never registered, so every call is answered with 401.
        var devices = new UserDeviceService(Client("not-a-token"), _credentials);

        var error = await Assert.ThrowsAsync<HttpRequestException>(() => devices.GetUserDevices());
        Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
    }

    [Fact]
    public async Task GetPairingResponse_GivesNullWhenTheWaitEndsUnanswered()
    {
        // Nobody answers this fresh nonce. The backend ends its one-second wait and the poll
        // yields null, not an exception.
        Assert.Null(await WebService.GetPairingResponse(backend.Address, HexId.GenerateHexId()));
    }

    /// <summary>
    /// PairingService.InitPairing needs Windows CNG (KeyShare.GenerateECDSAKeyPair uses ECDsaCng),
    /// so the pairing session it would keep is built here from portable keys and set in its place.
    /// </summary>
    [Fact]
    public async Task PairingByQr_FinalizePairingDecryptsThePostedReplyIntoTheSession()
    {
        // Portable keys on the shared curve replace the CNG pair. Only the desktop's public point
        // goes into the session.
        using var desktopEcdsa = ECDsa.Create(KeyShare.Curve);
        using var phoneEcdh = ECDiffieHellman.Create(KeyShare.Curve);
        using var phoneEcdsa = ECDsa.Create(KeyShare.Curve);
        var pairing = new PairingSession(HexId.GenerateHexId(), Guid.NewGuid().ToString(), "MySafe%20on%20Windows",
            new ECDsaKeyPair { Public = desktopEcdsa.ExportParameters(false).Q }, KeyShare.GenerateSymmetricKey());
        var payload = new PairingPayload
        {
            EcdhPublicKey = Convert.ToBase64String(phoneEcdh.ExportParameters(false).Q.ToX963()),
            EcdsaPublicKey = Convert.ToBase64String(phoneEcdsa.ExportParameters(false).Q.ToX963()),
            LocalNetworkConfig = new LocalNetworkConfig { Port = 4711 }
        };
        // Seals the JSON payload the way the phone does: AES-GCM with the session key and the
        // library's tag length, then Base64.
        string sealedPayload = Convert.ToBase64String(KeyShare.Encrypt(new AesGcm(pairing.SessionKey, KeyShare.TAG_LENGTH_BYTES),
            Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(payload))));

        // The poll is started but not awaited, so it is already waiting when the phone posts its
        // reply.
        var poll = WebService.GetPairingResponse(backend.Address, pairing.Nonce);
        var (token, userId) = await PostPairingReply(pairing.Nonce, sealedPayload);
        var response = await poll;
        Assert.Equal((sealedPayload, token), (response.PairingPayload, response.AuthenticationToken));

        var client = new HttpClient { BaseAddress = new Uri(backend.Address) };
        var sessions = new SessionService(_credentials, null!, null!, null!, null!);
        var service = new PairingService(_credentials, sessions, client, null!, null!, null!, null!, null!);
        // Puts the hand-built session into the private field that InitPairing would fill. If the
        // field is renamed, GetField returns null and this line throws.
        typeof(PairingService).GetField("_pairingSession", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(service, pairing);
        // Decrypts the sealed payload with the session key and fills sessions.Session from it.
        service.FinalizePairing(response);

        var session = sessions.Session;
        Assert.Equal((token, pairing.DeviceId, payload.EcdsaPublicKey, 4711), (session.AuthToken, session.DeviceId, session.PhoneEcdsaPublicKey, session.LocalNetworkConfig!.Port));
        // The payload carried the ECDH key as an X9.63 point, but the session keeps it as Base64
        // SubjectPublicKeyInfo.
        Assert.Equal(Convert.ToBase64String(phoneEcdh.ExportSubjectPublicKeyInfo()), session.PhoneEcdhPublicKey);
        // The token it installed on the shared client authorizes that user's calls.
        Assert.Equal(userId.ToString(), await new UserService(client, _credentials).GetUserIdAsync());
    }

    [Fact]
    public async Task Session_SavedThenLoadedInANewInstance_AndCheckIfPairedUntilLogout()
    {
        // A real token is needed, because the save path calls the backend for this user through
        // UserService.
        var (token, _) = await PostPairingReply(HexId.GenerateHexId());
        using var ecdsa = ECDsa.Create(KeyShare.Curve);
        var users = new UserService(Client(token), _credentials);
        var localServer = Fake<ILocalServer>();
        var saved = new SessionService(_credentials, new FileService(null!, users, null!), users, new ExternalPairingService(_credentials), localServer)
        {
            Session = new Session
            {
                AuthToken = token,
                DeviceId = Guid.NewGuid().ToString(),
                EcdsaKey = new ECDsaKeyPair { Private = RandomNumberGenerator.GetBytes(104), Public = ecdsa.ExportParameters(false).Q },
                PhoneEcdhPublicKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(91)),
                PhoneEcdsaPublicKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(65))
            }
        };
        // Writes the session into the credential store, where the new instance below reads it
        // back.
        await saved.SaveSessionAsync();

        // LoadSession needs only the credentials and the local server, so the other services are
        // left null.
        var loaded = new SessionService(_credentials, null!, null!, null!, localServer);
        loaded.LoadSession();
        var (a, b) = (saved.Session, loaded.Session);
        Assert.Equal((a.AuthToken, a.DeviceId, a.PhoneEcdhPublicKey, a.PhoneEcdsaPublicKey), (b.AuthToken, b.DeviceId, b.PhoneEcdhPublicKey, b.PhoneEcdsaPublicKey));
        // The key fields hold random bytes, so only the round trip is checked, not their meaning.
        Assert.Equal(a.EcdsaKey.Private, b.EcdsaKey.Private);
        // ECPoint is compared through its X9.63 bytes. The struct's own equality would compare
        // array references.
        Assert.Equal(a.EcdsaKey.Public.ToX963(), b.EcdsaKey.Public.ToX963());

        var pairing = new PairingService(_credentials, loaded, new HttpClient(), new BackupService(new HttpClient(), null!, null!, null!), users, null!, null!, localServer);
        // Paired while a loaded session exists. Logout must clear it, so the second check is
        // false.
        Assert.True(pairing.CheckIfPaired());
        pairing.Logout();
        Assert.False(pairing.CheckIfPaired());
    }
}
