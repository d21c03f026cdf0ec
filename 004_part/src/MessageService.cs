using BrariZo.Models;
using BrariZo.Models.AgentRPCTypes;
using BrariZo.Services;
using BrariZo.Utils;
using System.IO.Pipes;
using System.Text.Json;

/// <summary>
/// Relays the extension's messages. The extension sends agent messages,
/// {"Transaction": ..., "RPC": {"Type": "...", ...}}: the RPC types the agent handles go unchanged
/// to the agent over its pipe, and any other message goes unchanged to the phone over the local
/// server. What the phone sends is written to the browser, and the agent is told when the phone's
/// link comes and goes. Failures reach the extension as {"Type":"ErrorResponse","Source":"..."}.
/// </summary>
public class MessageService
{
    public const string PIPE_NAME = "com.peldazo.l8agent.browserhost";

    /// <summary>
    /// The agent may just have been started, so connecting waits for its pipe this long.
    /// </summary>
    private const int AGENT_CONNECT_TIMEOUT_MS = 10000;

    private static readonly string[] AgentRpcTypes = ["SetBrowserRequest", "GetPairingDataRequest", "ActivateWindowEvent"];

    private readonly BrowserStreamService _browserStreamService;
    private readonly ILocalServer _localServer;
    private readonly IExternalPairingService _externalPairingService;
    private bool _localServerStarted;
    private bool _disconnected;

    public MessageService(BrowserStreamService browserStreamService, ILocalServer localServer, IExternalPairingService externalPairingService)
    {
        _browserStreamService = browserStreamService;
        _localServer = localServer;
        _externalPairingService = externalPairingService;
        _localServer.MessageReceived += OnMessageReceived;
        _localServer.Connected += OnConnected;
        _localServer.Disconnected += OnDisconnected;
    }

    public async Task ProcessExtensionMessage(byte[] message, CancellationTokenSource cancel)
    {
        // The first message starts the local server for the paired mySafe client, so the phone
        // can connect while the browser is there.
        if (!_localServerStarted && _externalPairingService.GetRequiredClientOrDefault()?.LocalNetworkConfig is { } config)
        {
            _localServerStarted = true;
            await _localServer.StartAsync(config);
        }

        var agentMessage = JsonSerializer.Deserialize<AgentMessage<AgentRPC>>(message);
        if (agentMessage?.RPC != null && AgentRpcTypes.Contains(agentMessage.RPC.Type))
        {
            await SendToAgent(message, cancel.Token);
        }
        else if (!_localServer.IsConnected || !await _localServer.SendMessageAsync(message))
        {
            await _browserStreamService.WriteErrorMessage(nameof(ProcessExtensionMessage));
        }
    }

    /// <summary>
    /// Stops relaying the phone's messages to the browser and tells the agent the phone's link is
    /// gone with it. Later calls do nothing.
    /// </summary>
    public async Task DisconnectBrowser()
    {
        if (_disconnected)
        {
            return;
        }
        _disconnected = true;
        _localServer.MessageReceived -= OnMessageReceived;
        _localServer.Connected -= OnConnected;
        _localServer.Disconnected -= OnDisconnected;
        if (_localServer.IsConnected)
        {
            await NotifyAgent("DisconnectedEvent");
        }
    }

    /// <summary>
    /// One message per connection, as the agent's pipe server reads it. The agent closes its end
    /// when done and answers only RPCs it doesn't know (with an ErrorResponseRPC); such a reply goes to the
    /// browser. Reading to the end also keeps the pipe open until the agent has read the message.
    /// </summary>
    private async Task SendToAgent(byte[] message, CancellationToken cancellationToken)
    {
        using var pipe = new NamedPipeClientStream(".", PIPE_NAME, PipeDirection.InOut, PipeOptions.Asynchronous);
        await pipe.ConnectAsync(AGENT_CONNECT_TIMEOUT_MS, cancellationToken);
        await pipe.WriteAsync(message, cancellationToken);
        using var reply = new MemoryStream();
        await pipe.CopyToAsync(reply, cancellationToken);
        if (reply.Length > 0)
        {
            await _browserStreamService.WriteData(reply.ToArray());
        }
    }

    private async Task NotifyAgent(string type)
    {
        try
        {
            var message = new AgentMessage<AgentRPC>(Guid.NewGuid().ToString(), new AgentRPC { Type = type });
            await SendToAgent(JsonSerializer.SerializeToUtf8Bytes(message), CancellationToken.None);
        }
        catch (Exception e)
        {
            Logger.LogException(e, nameof(NotifyAgent));
        }
    }

    private async void OnConnected() => await NotifyAgent("ConnectedEvent");

    private async void OnDisconnected() => await NotifyAgent("DisconnectedEvent");

    private async void OnMessageReceived(IClientMessage message)
    {
        try
        {
            await _browserStreamService.WriteData(message.Message);
        }
        catch (Exception e)
        {
            Logger.LogException(e, nameof(OnMessageReceived));
        }
    }
}
