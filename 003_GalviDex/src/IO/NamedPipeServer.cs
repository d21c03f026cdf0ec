using GalviDex.Extensions;
using BrariZo.Models;
using BrariZo.Models.AgentRPCTypes;
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace GalviDex.IO;

/// <summary>
/// This service uses "Named Pipes" to talk with the browser host application.
/// We use a spin up/tear down server approach because most browsers do not
/// allow servicing two host applications simultaneously. It may work, but
/// we cannot guarantee that (we haven't verified it).
/// 
/// Named pipes allow the host application to start this application if needed.
/// We need that functionality because without it we might end up with multiple
/// instances starting up.
/// 
/// Named pipes on windows allow communication between the user and admin. If
/// we ever need to elevate this application, we can do that without much
/// modification to this class.
/// 
/// NOTE: The existing named pipe client may need to be disposed off when trying to
/// connect to the server since Chrome based browsers don't allow more than one `L8PC`
/// to access main agent simultaneously.
/// </summary>
internal static class NamedPipeServer
{
    #region Constants

    internal const int EXCEPTION_DELAY_MS = 5000;

    #endregion

    #region Members

    /// <summary>
    /// A token representing if the server should run.
    /// </summary>
    private static CancellationTokenSource? _cancelToken;

    /// <summary>
    /// A timeout token to ensure this application doesn't bind to the pipe too
    /// long, prohibiting another host.
    /// </summary>
    private static CancellationTokenSource? _timeoutToken;

    #endregion

    #region Properties

    /// <summary>
    /// Gets a value indicating whether whether this pipe is running (or restarting
    /// itself after an exception)
    /// </summary>
    public static bool Running { get; private set; }

    #endregion

    #region Methods

    /// <summary>
    /// Starts the pipe server on a long-term basis.
    /// </summary>
    /// <returns></returns>
    public static async Task StartServerAsync()
    {
        // Try to cancel this token, in case we're already running.
        TryCancel();

        // Start looping.
        Running = true;

        // A fresh source is made per start because TryCancel disposes the old one; the loop and
        // its delays all observe this token.
        _cancelToken = new CancellationTokenSource();

        // Running on background thread
        await Task.Factory.StartNew(ServerLoop, _cancelToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);
    }

    /// <summary>
    /// Forces the pipe to stop.
    /// </summary>
    public static void StopServer()
    {
        Running = false;
        TryCancel();
    }

    /// <summary>
    /// Attempts to cancel the token and return whether it is cancelled.
    /// </summary>
    private static bool TryCancel()
    {
        if (_cancelToken == null)
        {
            return false;
        }

        // Cancel comes before Dispose so waiters on the token are released; the field is then
        // cleared so later null checks treat the server as stopped.
        _cancelToken.Cancel();
        _cancelToken.Dispose();
        _cancelToken = null;

        // The per-connection timeout is cancelled too, so a tick in progress is not kept alive
        // after the server stops.
        DisposeTimeout(true);

        return true;
    }

    private static void DisposeTimeout(bool cancel = false)
    {
        if (_timeoutToken != null)
        {
            if (cancel)
            {
                _timeoutToken.Cancel();
            }
            _timeoutToken.Dispose();
            _timeoutToken = null;
        }
    }

    /// <summary>
    /// The servers "game loop" like functionality. Creates a pipe server and keeps it alive.
    /// </summary>
    private static async Task ServerLoop()
    {
        // Each pass runs one connection from accept to dispose, then goes back to waiting;
        // StopServer clears Running to end the loop; a restart cancels this loop's token, so the
        // old loop ends and only the new one serves the pipe.
        var token = _cancelToken!.Token;
        while(Running && !token.IsCancellationRequested)
        {
            // Ensure the timeout pipe is disposed off
            DisposeTimeout(false);

            // This helps prevent a constant exception loop when the server fails to start
            // or throws an exception beyond the try/catch of the serve tick method.
            try
            {
                await ServerTick();
            }
            catch (Exception e)
            {
                App.LogException(e, "PELDAZO Named Pipe Server Exception");

                // Don't delay the loop if the service has been cancelled, this either means
                // we're stopping the application, or the application is restarting the service.
                if (!Running || token.IsCancellationRequested)
                {
                    return;
                }

                // The 5 second pause keeps a failing start from spinning, and the token cuts the
                // pause short when the server stops.
                await Task.Delay(EXCEPTION_DELAY_MS, token);
            }

            // A short pause between connections gives the old pipe instance time to release before
            // the next one is created.
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Pipe servers require a "spin up and tear down" approach for browser compatibility, thus
    /// this method represents a single instance of that lifetime.
    /// </summary>
    private static async Task ServerTick()
    {
        var server = new NamedPipeServerStream(
            // The name of our host. When their browser says "connect to com.peldazo.l8agent.browserhost",
            // Windows will spin up our own instance that isn't associated with a user token, managed by the
            // system. This means we can access the browser host pipe whereas a user service cannot.
            "com.peldazo.l8agent.browserhost",

            // Might need to change this in the future, but this app will
            // be both writing and responding to messages.
            PipeDirection.InOut,

            // Only support one server instance, our host application and this local service instance. Any
            // additional connections will be revoked. Browsers don't allow sharing of the host application.
            maxNumberOfServerInstances: 1,

            // Messages instead of byte streaming
            PipeTransmissionMode.Message);

        // If the server says to cancel, we need to "disconnect" the pipe
        try
        {
            // The stream is created before this check so the finally block still disposes it when
            // the server has already been stopped.
            if (!Running || _cancelToken == null)
            {
                return;
            }

            try
            {
                // Wait for the browser host to connect to our server.
                await server.WaitForConnectionAsync(_cancelToken.Token);
            }
            catch (IOException)
            {
                // Did not connect
                server.Disconnect();
                return;
            }
            catch (TaskCanceledException)
            {
                return;
            }

            // Now that we've connected, create a server timeout, to ensure we do not keep the
            // tube open when there is no host discovered.
            _timeoutToken = CancellationTokenSource.CreateLinkedTokenSource(_cancelToken.Token);
            // The connection is given at most 30 seconds so a quiet host cannot hold the only pipe
            // instance; the read observes it, and stopping the server cancels it too.
            _timeoutToken.CancelAfter(TimeSpan.FromSeconds(30));

            // Read the request from the client and respond.
            // Get the raw JSON message bytes.
            byte[] messageBytes;
            try
            {
                using var ms = new MemoryStream();
                byte[] buffer = new byte[1024];
                // Message mode can split one message across several reads; reading until
                // IsMessageComplete joins messages larger than the 1024-byte buffer.
                do
                {
                    var bytesRead = await server.ReadAsync(buffer, 0, buffer.Length, _timeoutToken.Token);

                    await ms.WriteAsync(buffer, 0, bytesRead);
                }
                while (!server.IsMessageComplete);

                messageBytes = ms.ToArray();
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // Browser host application has disconnected.
            if (messageBytes.Length == 0)
            {
                return;
            }

            // Not a full message
            if (!server.IsMessageComplete)
            {
                return;
            }

            // Transform our message into a string
            var messageJson = Encoding.UTF8.GetString(messageBytes);
            if (string.IsNullOrEmpty(messageJson))
            {
                return;
            }

            // Parse messages and route them off to their message types
            var messageGeneric = JsonSerializer.Deserialize<AgentMessage<AgentRPC>>(messageJson);

            try
            {
                // Known requests are handled without any reply; only unrecognised types are
                // written back to the host.
                switch (messageGeneric!.RPC.Type)
                {
                    case "SetBrowserRequest":
                        App.SetConnectedBrowser(GetRPC<SetBrowserRequest>(messageJson).Browser);
                        return;
                    // A pairing-data request also identifies the browser, so it records the
                    // connected browser in the same way as SetBrowserRequest.
                    case "GetPairingDataRequest":
                        App.SetConnectedBrowser(GetRPC<GetPairingDataRequest>(messageJson).Browser);
                        return;
                    case "ConnectedEvent":
                        App.SetLocalNetworkConnected(true);
                        return;
                    case "DisconnectedEvent":
                        App.SetLocalNetworkConnected(false);
                        return;
                    case "ActivateWindowEvent":
                        // Activate the user interface
                        await ActivateWindowAsync(_cancelToken!.Token);
                        return;
                    default:
                        // The host gets an error response under the request's transaction.
                        await WriteResponse(server, new AgentMessage<ErrorResponseRPC>(
                            messageGeneric.Transaction,
                            new ErrorResponseRPC()), _cancelToken!.Token);
                        return;
                }
            }
            catch (TaskCanceledException)
            {
                return;
            }
        }
        finally
        {
            // Disposing closes the pipe instance so the next tick can create a new one under the
            // same name.
            server?.Dispose();
        }
    }

    private static T GetRPC<T>(string agentMessageJson)
        where T : AgentRPC
    {
        return JsonSerializer.Deserialize<AgentMessage<T>>(agentMessageJson)!.RPC;
    }

    /// <summary>
    /// Engages the dashboard window on the UI thread.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private static async Task ActivateWindowAsync(CancellationToken cancellationToken)
    {
        // ApplicationIdle priority runs the activation only after pending UI work is done; the
        // token is not passed on, so the activation itself cannot be cancelled.
        await App.Current.Dispatcher.InvokeAsync(App.ActivateDashboard, DispatcherPriority.ApplicationIdle);
    }

    private static async Task WriteResponse<T>(
        NamedPipeServerStream server,
        AgentMessage<T> agentMessage,
        CancellationToken cancellationToken)
        where T : AgentRPC
    {
        // No options are passed to Serialize, so property names use the default naming.
        var messageString = JsonSerializer.Serialize(agentMessage);
        var messageBytes = Encoding.UTF8.GetBytes(messageString);
        await server.WriteAsync(messageBytes, cancellationToken);
    }
    #endregion
}
