// Stand-in for the maker's REST backend (the real server can't be had). It serves only the routes
// 006_BrariZo calls (WebServices/RestAPIConstants.cs) and keeps all state in memory:
//   GET  /api/pairing                    long poll on X-Pairing-Token (the nonce)
//   POST /api/pairing/{nonce}            a phone stand-in or test posts { PairingPayload, AuthenticationToken? };
//                                        replies { AuthenticationToken, UserId }
//   POST /api/message                    the desktop's PhoneMessage, held until the phone answers
//   GET  /api/message/pending            a phone stand-in fetches its user's waiting PhoneMessages
//   POST /api/message/{transaction}      a phone stand-in posts the PhoneResponse for a message
//   GET  /api/account/userId
//   GET|POST /api/mysafe/devices, PUT|DELETE /api/mysafe/devices/{id}
//   GET  /api/backup/size
//   GET  /api/backup/recovery/cloud-storages, POST|DELETE /api/backup/recovery/cloud-storage?email=
// Users authenticate with "Authorization: <token>" (no scheme), as PairingService sets it.
// Settings (appsettings, environment or command line): DeviceLimit (2), StorageCapacity (bytes),
// PairingWaitSeconds (90), MessageWaitSeconds (90). Start: dotnet run --project stubs/Backend --urls http://127.0.0.1:PORT
using System.Collections.Concurrent;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
});
var app = builder.Build();

int deviceLimit = app.Configuration.GetValue("DeviceLimit", 2);
long storageCapacity = app.Configuration.GetValue("StorageCapacity", 5L * 1024 * 1024 * 1024);
var pairingWait = TimeSpan.FromSeconds(app.Configuration.GetValue("PairingWaitSeconds", 90));
var messageWait = TimeSpan.FromSeconds(app.Configuration.GetValue("MessageWaitSeconds", 90));

var tokens = new ConcurrentDictionary<string, Guid>();
var users = new ConcurrentDictionary<Guid, UserState>();
var pairings = new ConcurrentDictionary<string, TaskCompletionSource<PairingResponse>>();
var messages = new ConcurrentDictionary<string, PendingMessage>();

// The one reply slot per nonce, made by whichever of the desktop and the phone comes first.
TaskCompletionSource<PairingResponse> PairingSlot(string nonce) =>
    pairings.GetOrAdd(nonce, _ => new TaskCompletionSource<PairingResponse>(TaskCreationOptions.RunContinuationsAsynchronously));

UserState? UserOf(HttpContext context)
{
    string token = context.Request.Headers.Authorization.ToString().Trim();
    return token.Length > 0 && tokens.TryGetValue(token, out var userId) ? users[userId] : null;
}

// Pairing: the desktop waits on its nonce; the phone's reply is kept until the desktop takes it.
app.MapGet("/api/pairing", async (HttpContext context) =>
{
    string nonce = context.Request.Headers["X-Pairing-Token"].ToString();
    if (nonce.Length == 0)
        return Results.BadRequest();
    var reply = PairingSlot(nonce);
    try
    {
        var response = await reply.Task.WaitAsync(pairingWait, context.RequestAborted);
        pairings.TryRemove(new KeyValuePair<string, TaskCompletionSource<PairingResponse>>(nonce, reply));
        return Results.Json(response);
    }
    catch (TimeoutException)
    {
        return Results.StatusCode(StatusCodes.Status408RequestTimeout);
    }
});

// The token belongs to the poster's user when the post carries a known token, else to a new user.
// An issued token has dashes: the app's credential store reads a value that happens to be valid
// base64 as compressed data, so a token must not look like base64.
app.MapPost("/api/pairing/{nonce}", (string nonce, PairingResponse body, HttpContext context) =>
{
    string token = string.IsNullOrEmpty(body.AuthenticationToken) ? Guid.NewGuid().ToString() : body.AuthenticationToken;
    var user = UserOf(context) ?? users.GetOrAdd(Guid.NewGuid(), id => new UserState(id));
    if (tokens.GetOrAdd(token, user.Id) != user.Id)
        return Results.Conflict();
    var reply = PairingSlot(nonce);
    if (!reply.TrySetResult(new PairingResponse(body.PairingPayload, token)))
        return Results.Conflict();
    return Results.Json(new { AuthenticationToken = token, UserId = user.Id });
});

var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
    UserOf(context.HttpContext) == null ? Results.Unauthorized() : await next(context));

// Phone relay: the message waits until the phone stand-in posts its reply under the same transaction.
api.MapPost("/message", async (PhoneMessage message, HttpContext context) =>
{
    var pending = new PendingMessage(UserOf(context)!.Id, message, new TaskCompletionSource<PhoneResponse>(TaskCreationOptions.RunContinuationsAsynchronously));
    if (string.IsNullOrEmpty(message.Transaction) || !messages.TryAdd(message.Transaction, pending))
        return Results.Conflict();
    try
    {
        var response = await pending.Reply.Task.WaitAsync(messageWait, context.RequestAborted);
        return Results.Json(response with { IsLocalNetworkResponse = false });
    }
    catch (TimeoutException)
    {
        return Results.StatusCode(StatusCodes.Status504GatewayTimeout);
    }
    finally
    {
        messages.TryRemove(message.Transaction, out _);
    }
});

api.MapGet("/message/pending", (HttpContext context) =>
{
    var userId = UserOf(context)!.Id;
    return Results.Json(messages.Values.Where(m => m.UserId == userId && !m.Reply.Task.IsCompleted).Select(m => m.Message).ToList());
});

api.MapPost("/message/{transaction}", (string transaction, PhoneResponse response, HttpContext context) =>
    messages.TryGetValue(transaction, out var pending) && pending.UserId == UserOf(context)!.Id && pending.Reply.TrySetResult(response)
        ? Results.Ok()
        : Results.NotFound());

api.MapGet("/account/userId", (HttpContext context) => Results.Json(UserOf(context)!.Id.ToString()));

// Devices: one record per device id; SafeSyncOn is on once the device has a cloud email.
api.MapGet("/mysafe/devices", (HttpContext context) =>
{
    var user = UserOf(context)!;
    lock (user)
        return Results.Json(new { Devices = user.Devices.ToArray(), DeviceLimit = deviceLimit });
});

api.MapPost("/mysafe/devices", (DeviceBody body, HttpContext context) =>
{
    var user = UserOf(context)!;
    lock (user)
    {
        int index = user.Devices.FindIndex(d => d.Id == body.Id);
        if (index < 0 && user.Devices.Count >= deviceLimit)
            return Results.Problem($"Device limit of {deviceLimit} reached", statusCode: StatusCodes.Status409Conflict);
        var device = body.ToDevice();
        if (index < 0)
            user.Devices.Add(device);
        else
            user.Devices[index] = device;
        return Results.Json(device);
    }
});

api.MapPut("/mysafe/devices/{id:guid}", (Guid id, DeviceBody body, HttpContext context) =>
{
    var user = UserOf(context)!;
    lock (user)
    {
        int index = user.Devices.FindIndex(d => d.Id == id);
        if (index < 0)
            return Results.NotFound();
        // The record {id} is replaced by the body (the replacing computer's id, name and cloud email).
        var device = body.ToDevice();
        user.Devices.RemoveAll(d => d.Id == device.Id && d.Id != id);
        user.Devices[user.Devices.FindIndex(d => d.Id == id)] = device;
        return Results.Json(device);
    }
});

api.MapDelete("/mysafe/devices/{id:guid}", (Guid id, HttpContext context) =>
{
    var user = UserOf(context)!;
    lock (user)
        return user.Devices.RemoveAll(d => d.Id == id) > 0 ? Results.Ok() : Results.NotFound();
});

// Backups live in the user's own cloud storage and no route here uploads files, so this server
// holds no bytes for a user; the app recomputes Size locally and caps imports by Capacity.
api.MapGet("/backup/size", () => Results.Json(new { Size = 0L, Capacity = storageCapacity }));

api.MapGet("/backup/recovery/cloud-storages", (HttpContext context) =>
{
    var user = UserOf(context)!;
    lock (user)
        return Results.Json(user.LoginHints.ToList());
});

api.MapPost("/backup/recovery/cloud-storage", (string? email, HttpContext context) =>
{
    if (string.IsNullOrEmpty(email))
        return Results.BadRequest();
    var user = UserOf(context)!;
    lock (user)
    {
        if (!user.LoginHints.Contains(email, StringComparer.OrdinalIgnoreCase))
            user.LoginHints.Add(email);
    }
    return Results.Ok();
});

api.MapDelete("/backup/recovery/cloud-storage", (string? email, HttpContext context) =>
{
    var user = UserOf(context)!;
    lock (user)
        user.LoginHints.RemoveAll(h => string.Equals(h, email, StringComparison.OrdinalIgnoreCase));
    return Results.Ok();
});

app.Run();

record PairingResponse(string PairingPayload, string? AuthenticationToken);
record PhoneMessage(string DeviceId, bool BLE, string PublickKey, string Payload, string Signature, string Transaction, string Version);
record PhoneResponse(string? Payload, string? Signature, bool IsLocalNetworkResponse);
record PendingMessage(Guid UserId, PhoneMessage Message, TaskCompletionSource<PhoneResponse> Reply);
record UserDevice(Guid Id, string Name, string? CloudEmail, bool SafeSyncOn);

record DeviceBody(Guid Id, string Name, string? CloudEmail)
{
    public UserDevice ToDevice() => new(Id, Name, CloudEmail, !string.IsNullOrEmpty(CloudEmail));
}

class UserState(Guid id)
{
    public Guid Id { get; } = id;
    public List<UserDevice> Devices { get; } = new();
    public List<string> LoginHints { get; } = new();
}
