using BrariZo.IO;
using BrariZo.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BrariZo.Services;

/// <summary>
/// The desktop's end of the local-network channel: it listens on TCP and serves one phone at a
/// time. Every message, both ways, is a 4-byte little-endian length followed by that many bytes of
/// UTF-8 JSON. A reply carries the "Transaction" of the request it answers.
/// </summary>
public class SocketServer : ILocalServer
{
    // StartAsync waits this long for the phone after it starts listening: MessageService checks
    // IsConnected right after awaiting StartAsync and otherwise goes to the remote server, whose
    // request still races a local reply through AddTask. Already listening means no wait.
    private static readonly TimeSpan ConnectWait = TimeSpan.FromSeconds(2);
    // The phone's user may have to confirm a dialog before the reply comes.
    private static readonly TimeSpan ResponseTimeout = TimeSpan.FromSeconds(90);

    private readonly object _lock = new();
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly ConcurrentDictionary<string, TaskCompletionSource<PhoneResponse>> _tasks = new();
    private TcpListener? _listener;
    private CancellationTokenSource? _cts;
    private Task? _acceptLoop;
    private TcpClient? _client;
    private TaskCompletionSource _connectionClosed = new();

    public event Action<IClientMessage>? MessageReceived;

    public event Action? Connected;

    public event Action? Disconnected;

    public bool IsConnected { get; private set; }

    /// <summary>
    /// Starts listening on the config's address (or the machine's IPv4 address) and port. A null
    /// config, or a start while already listening, does nothing; a failure to listen is logged and
    /// leaves the server stopped, so callers fall back to the remote server.
    /// </summary>
    public async Task StartAsync(LocalNetworkConfig config)
    {
        if (config == null)
            return;

        var firstConnection = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (_lock)
        {
            if (_listener != null)
                return;

            try
            {
                var address = string.IsNullOrEmpty(config.Address) ? ILocalServer.GetLocalIPAddress() : IPAddress.Parse(config.Address);
                _listener = new TcpListener(address, config.Port);
                _listener.Start();
            }
            catch (Exception ex)
            {
                _listener = null;
                Logger.LogException(ex, nameof(StartAsync));
                return;
            }

            _cts = new CancellationTokenSource();
            _acceptLoop = AcceptLoop(_listener, firstConnection, _cts.Token);
        }

        await Task.WhenAny(firstConnection.Task, Task.Delay(ConnectWait));
    }

    /// <summary>
    /// Closes the phone's connection and the listener; the server can be started again.
    /// </summary>
    public async Task StopAsync()
    {
        Task? acceptLoop;
        lock (_lock)
        {
            if (_listener == null)
                return;

            _cts!.Cancel();
            _listener.Stop();
            _client?.Dispose();
            acceptLoop = _acceptLoop;
            _listener = null;
        }

        await acceptLoop!;
    }

    /// <summary>
    /// Sends the message and waits for the phone's reply under its transaction. Returns null when not
    /// connected, when the connection drops, or after the timeout.
    /// </summary>
    public async Task<PhoneResponse?> SendMessageAsync(PhoneMessage phoneMessage)
    {
        var tcs = new TaskCompletionSource<PhoneResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
        var closed = _connectionClosed.Task;
        _tasks[phoneMessage.Transaction] = tcs;
        try
        {
            if (!await SendMessageAsync(JsonConvert.SerializeObject(phoneMessage)))
                return null;

            await Task.WhenAny(tcs.Task, closed, Task.Delay(ResponseTimeout));
            return tcs.Task.IsCompletedSuccessfully ? tcs.Task.Result : null;
        }
        finally
        {
            _tasks.TryRemove(KeyValuePair.Create(phoneMessage.Transaction, tcs));
        }
    }

    public void AddTask(string transaction, TaskCompletionSource<PhoneResponse> task)
    {
        _tasks[transaction] = task;
    }

    public void RemoveTask(string transaction)
    {
        _tasks.TryRemove(transaction, out _);
    }

    public Task<bool> SendMessageAsync(string message)
    {
        return SendMessageAsync(Encoding.UTF8.GetBytes(message));
    }

    /// <summary>
    /// Sends one framed message; false when not connected or the write fails.
    /// </summary>
    public async Task<bool> SendMessageAsync(byte[] message)
    {
        var client = _client;
        if (!IsConnected || client == null)
            return false;

        var frame = MessageFrame.Create(message);
        await _writeLock.WaitAsync();
        try
        {
            await client.GetStream().WriteAsync(frame);
            return true;
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or InvalidOperationException)
        {
            return false;
        }
        finally
        {
            _writeLock.Release();
        }
    }

    /// <summary>
    /// Sends the message under the given transaction without waiting for a reply.
    /// </summary>
    public Task<bool> SendMessageAsync(string transaction, PhoneMessage phoneMessage)
    {
        var json = JObject.FromObject(phoneMessage);
        json["Transaction"] = transaction;
        return SendMessageAsync(json.ToString(Formatting.None));
    }

    private async Task AcceptLoop(TcpListener listener, TaskCompletionSource firstConnection, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync(token);
            }
            catch (Exception ex) when (ex is OperationCanceledException or SocketException or ObjectDisposedException or InvalidOperationException)
            {
                break;
            }

            lock (_lock)
            {
                if (token.IsCancellationRequested)
                {
                    client.Dispose();
                    break;
                }
                _client = client;
                _connectionClosed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                IsConnected = true;
            }

            var closed = _connectionClosed;
            try
            {
                firstConnection.TrySetResult();
                Connected?.Invoke();
                await ReadLoop(client.GetStream(), token);
            }
            catch (Exception ex) when (ex is not (EndOfStreamException or IOException or OperationCanceledException or ObjectDisposedException))
            {
                Logger.LogException(ex, nameof(AcceptLoop));
            }
            catch (Exception)
            {
                // The phone closed the connection, or the server was stopped.
            }
            finally
            {
                lock (_lock)
                {
                    IsConnected = false;
                    _client = null;
                }
                client.Dispose();
                closed.TrySetResult();
                Disconnected?.Invoke();
            }
        }
    }

    private async Task ReadLoop(NetworkStream stream, CancellationToken token)
    {
        while (true)
        {
            HandleMessage(await MessageFrame.ReadAsync(stream, token) ?? throw new EndOfStreamException());
        }
    }

    /// <summary>
    /// A message whose transaction has a registered task is that task's reply; anything else goes
    /// to MessageReceived as it came.
    /// </summary>
    private void HandleMessage(byte[] message)
    {
        string? transaction = null;
        JObject? json = null;
        try
        {
            json = JObject.Parse(Encoding.UTF8.GetString(message));
            transaction = json.Value<string>("Transaction");
        }
        catch (JsonException)
        {
        }

        if (transaction != null && _tasks.TryRemove(transaction, out var task))
        {
            var response = json!.ToObject<PhoneResponse>()!;
            response.IsLocalNetworkResponse = true;
            task.TrySetResult(response);
        }
        else
        {
            MessageReceived?.Invoke(new SocketMessage { Message = message });
        }
    }
}
