/*
 * These tests act as the phone against a real SocketServer over loopback TCP. Each test gets its
 * own server and free port because xUnit builds a new instance per test, and Dispose stops the
 * server afterwards. StartAndConnect starts the server and connects a raw TcpClient, which it
 * wraps in Phone. Phone sends JSON through HostTests.Frame and reads frames of a 4-byte
 * little-endian length followed by a UTF-8 body. Every wait is capped by Wait, so a hang fails the
 * test instead of stalling it.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BrariZo.Models;
using BrariZo.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MySafe.Tests;

/// <summary>
/// The test plays the phone: it connects to the server over loopback on a free port and speaks the
/// length-prefixed JSON frames.
/// </summary>
public class SocketServerTests : IDisposable
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    /// <summary>
    /// A fresh server per test instance, so no state is shared between tests.
    /// </summary>
    private readonly SocketServer _server = new();
    private readonly LocalNetworkConfig _config = new() { Address = "127.0.0.1", Port = FreePort() };

    public void Dispose() => _server.StopAsync().Wait();

    [Fact]
    public async Task ConnectedPhone_AnswersRequest_WithAnyMessageSize()
    {
        // Subscribe before connecting so the Connected event cannot fire before the test listens
        // for it.
        var connected = Signal(h => _server.Connected += h);
        using var phone = await StartAndConnect();
        await connected.WaitAsync(Wait);
        Assert.True(_server.IsConnected);

        // A 300,000-character payload checks that framing works when a message is larger than a
        // single socket read.
        var message = new PhoneMessage { Transaction = Guid.NewGuid().ToString(), Payload = new string('a', 300_000) };
        var reply = _server.SendMessageAsync(message);
        var request = JObject.Parse(await phone.Receive());
        Assert.Equal(message.Payload, (string?)request["Payload"]);
        // The reply echoes the request's Transaction so the server can match it to the pending
        // SendMessageAsync, and the "p" prefix shows the answer really came from the phone.
        await phone.Send(new { Transaction = (string?)request["Transaction"], Payload = "p" + request["Payload"], Signature = "s" });

        var response = (await reply.WaitAsync(Wait))!;
        Assert.Equal("p" + message.Payload, response.Payload);
        Assert.True(response.IsLocalNetworkResponse);
    }

    [Fact]
    public async Task IncomingMessages_CompleteRegisteredTask_OthersAreRaised()
    {
        var received = new TaskCompletionSource<IClientMessage>();
        _server.MessageReceived += m => received.TrySetResult(m);
        using var phone = await StartAndConnect();
        var task = new TaskCompletionSource<PhoneResponse>();
        // Only t1 keeps a registered task, because t2 is removed right away, so the t2 message has
        // nothing to complete and must come out through MessageReceived.
        _server.AddTask("t1", task);
        _server.AddTask("t2", new TaskCompletionSource<PhoneResponse>());
        _server.RemoveTask("t2");

        await phone.Send(new { Transaction = "t1", Payload = "x" });
        Assert.Equal("x", (await task.Task.WaitAsync(Wait)).Payload);
        await phone.Send(new { Transaction = "t2", Payload = "y" });
        var raised = await received.Task.WaitAsync(Wait);
        Assert.Equal("y", (string?)JObject.Parse(Encoding.UTF8.GetString(raised.Message))["Payload"]);
    }

    [Fact]
    public async Task PhoneDisconnecting_EndsPendingRequest_AndConnection()
    {
        var disconnected = Signal(h => _server.Disconnected += h);
        var phone = await StartAndConnect();
        var reply = _server.SendMessageAsync(new PhoneMessage { Transaction = "t" });
        await phone.Receive();
        phone.Dispose();

        // Closing the phone while a request is pending makes that request finish with null instead
        // of waiting for a reply.
        Assert.Null(await reply.WaitAsync(Wait));
        await disconnected.WaitAsync(Wait);
        Assert.False(_server.IsConnected);
        Assert.False(await _server.SendMessageAsync("{}"));
    }

    [Fact]
    public async Task Stop_ClosesConnection_AndServerStartsAgain()
    {
        using var first = await StartAndConnect();
        await _server.StopAsync();
        Assert.False(_server.IsConnected);
        // A read that returns 0 bytes means the server closed its end of the socket.
        Assert.Equal(0, await first.Stream.ReadAsync(new byte[1]).AsTask().WaitAsync(Wait));

        using var second = await StartAndConnect();
        Assert.True(_server.IsConnected);
        Assert.True(await _server.SendMessageAsync("{\"A\":1}"));
        Assert.Equal("{\"A\":1}", await second.Receive());
    }

    private async Task<Phone> StartAndConnect()
    {
        // The start task is awaited only after the client connects, so a StartAsync that waits for
        // the phone cannot block the test.
        var start = _server.StartAsync(_config);
        var client = new TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, _config.Port);
        await start.WaitAsync(Wait);
        return new Phone(client);
    }

    private static Task Signal(Action<Action> subscribe)
    {
        var tcs = new TaskCompletionSource();
        // TrySetResult lets the event fire more than once without throwing.
        subscribe(() => tcs.TrySetResult());
        return tcs.Task;
    }

    internal static int FreePort()
    {
        // Port 0 lets the OS choose a free port, which is read back and then released for the
        // server to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private sealed class Phone(TcpClient client) : IDisposable
    {
        public NetworkStream Stream { get; } = client.GetStream();

        public async Task Send(object message)
        {
            await Stream.WriteAsync(HostTests.Frame(JsonConvert.SerializeObject(message)));
        }

        public async Task<string> Receive()
        {
            var header = new byte[4];
            await Stream.ReadExactlyAsync(header).AsTask().WaitAsync(Wait);
            // The header gives the body length, for example 07 00 00 00 means a 7-byte body.
            var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
            await Stream.ReadExactlyAsync(body).AsTask().WaitAsync(Wait);
            return Encoding.UTF8.GetString(body);
        }

        public void Dispose() => client.Dispose();
    }
}
