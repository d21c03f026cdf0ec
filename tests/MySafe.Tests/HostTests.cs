/*
 * Tests the browser's native-messaging host: message framing, finding a parent process, relaying
 * between the browser, the agent's pipe and a phone socket, and how the host process exits when no
 * agent is present. Frame builds messages in the host's wire format, and the relay test checks
 * bytes against it. The relay test seeds the installer vault through CredentialTests, so this
 * class shares the "Credentials" collection and never runs beside those tests. ServeAgent plays
 * the agent's named pipe and collects what the host sends to it.
 */
using BrariZo.Models;
using BrariZo.Services;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Xunit;

namespace MySafe.Tests;

/// <summary>
/// The browser's native-messaging host (004): its framing, parent lookup, relaying and start. The
/// relay reads the installer's vault (PELDAZO/KeyVault), so these run with the credential tests.
/// </summary>
[Collection("Credentials")]
public class HostTests
{
    /// <summary>
    /// The wire format is a 4-byte little-endian length followed by the UTF-8 body; for example
    /// "{}" becomes 02 00 00 00 7B 7D.
    /// </summary>
    internal static byte[] Frame(string json)
    {
        var body = Encoding.UTF8.GetBytes(json);
        var frame = new byte[4 + body.Length];
        BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length);
        body.CopyTo(frame, 4);
        return frame;
    }

    [Fact]
    public void GetParentProcess_FindsTheParent_AndNullForTheFirstProcess()
    {
        // A long-lived child process whose parent is known to be this test process.
        using var child = Process.Start("sleep", "30");
        try
        {
            var stream = new BrowserStreamService(Stream.Null, Stream.Null);
            Assert.Equal(Environment.ProcessId, stream.GetParentProcess(child.Id)!.Id);
            // With no argument the lookup targets the current process, whose parent is another
            // process.
            Assert.NotEqual(Environment.ProcessId, stream.GetParentProcess().Id);
            // Process 1 has no parent, so the lookup returns null.
            Assert.Null(stream.GetParentProcess(1));
        }
        finally
        {
            // The 30-second child is killed even when an assertion fails, so it does not outlive
            // the test.
            child.Kill();
        }
    }

    [Fact]
    public async Task ProcessExtensionMessage_RelaysToAgentAndPhone_AndPhoneMessagesToBrowser()
    {
        // The vault gives this port to the mySafe client, and the phone connects to it after the
        // host starts listening.
        int port = SocketServerTests.FreePort();
        CredentialTests.WriteInstallerVault(new PairingClient { Type = "mySafe", LocalNetworkConfig = new() { Address = "127.0.0.1", Port = port } });
        // The host's writes to the browser land in this pipe, so the test can read them back.
        using var fromHost = new AnonymousPipeServerStream(PipeDirection.In);
        // The browser side sends nothing (Stream.Null) and receives through the pipe's client end.
        var browser = new BrowserStreamService(Stream.Null, new AnonymousPipeClientStream(PipeDirection.Out, fromHost.ClientSafePipeHandle));
        var localServer = new SocketServer();
        var host = new MessageService(browser, localServer, new ExternalPairingService(new CredentialService()));
        try
        {
            // The agent is started first and expects three messages: connected, the relayed
            // request, and disconnected.
            var agent = ServeAgent(3);
            const string setBrowser = "{\"Transaction\":\"1\",\"RPC\":{\"Type\":\"SetBrowserRequest\",\"Browser\":\"chrome\"}}";
            // The request is started but not awaited until the phone has connected, so the
            // connection is made while it runs.
            var first = host.ProcessExtensionMessage(Encoding.UTF8.GetBytes(setBrowser), new());
            using var phone = new TcpClient();
            await phone.ConnectAsync(IPAddress.Loopback, port);
            await first;

            const string toPhone = "{\"Transaction\":\"2\",\"Payload\":\"abc\"}";
            await host.ProcessExtensionMessage(Encoding.UTF8.GetBytes(toPhone), new());
            // toPhone is all ASCII, so its character count equals its UTF-8 byte count.
            var frame = new byte[4 + toPhone.Length];
            // The timeout turns a relay that never arrives into a failure instead of a hang.
            await phone.GetStream().ReadExactlyAsync(frame).AsTask().WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(Frame(toPhone), frame);

            await phone.GetStream().WriteAsync(Frame("{\"Type\":\"FromPhone\"}"));
            // A second BrowserStreamService reads the pipe, using the same framing the host wrote.
            var toBrowser = await new BrowserStreamService(fromHost, Stream.Null).ReadData(new()).WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("{\"Type\":\"FromPhone\"}", Encoding.UTF8.GetString(toBrowser));

            // Disconnecting the browser makes the host send its DisconnectedEvent to the agent.
            await host.DisconnectBrowser();
            var toAgent = await agent.WaitAsync(TimeSpan.FromSeconds(20));
            Assert.Contains(setBrowser, toAgent);
            // The host may connect to the agent more than once at the same time, so arrival order
            // is not fixed; the types are compared after sorting.
            Assert.Equal(new[] { "ConnectedEvent", "DisconnectedEvent", "SetBrowserRequest" },
                toAgent.Select(m => JsonDocument.Parse(m).RootElement.GetProperty("RPC").GetProperty("Type").GetString()).Order());
        }
        finally
        {
            // The server is stopped and the vault removed even on failure, so later tests start
            // clean.
            await localServer.StopAsync();
            CredentialTests.RemoveInstallerVault();
        }
    }

    /// <summary>
    /// Serves the agent's pipe for the given number of connections, one message each. A byte-mode
    /// pipe, as message mode is Windows-only; a spare instance keeps the pipe listening while one
    /// connection is read, since the host may connect twice at once.
    /// </summary>
    private static async Task<List<string>> ServeAgent(int count)
    {
        var messages = new List<string>();
        var buffer = new byte[4096];
        // Up to three instances may exist, and byte mode is used for portability.
        NamedPipeServerStream NewInstance() => new(MessageService.PIPE_NAME, PipeDirection.InOut, 3, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var pipe = NewInstance();
        // The spare keeps the pipe name listening while the current connection is read.
        var spare = NewInstance();
        while (messages.Count < count)
        {
            await pipe.WaitForConnectionAsync();
            // Each connection carries one message, taken as a single read of at most 4096 bytes.
            messages.Add(Encoding.UTF8.GetString(buffer, 0, await pipe.ReadAsync(buffer)));
            // After one message, the spare becomes current and a new spare is made, so two
            // instances stay open.
            pipe.Dispose();
            (pipe, spare) = (spare, NewInstance());
        }
        pipe.Dispose();
        spare.Dispose();
        return messages;
    }

    [Fact]
    public async Task Host_WithoutTheAgent_RepliesWithErrorAndExitsWithOne()
    {
        // HOME and XDG_DATA_HOME point at an empty folder, so the host finds none of this
        // machine's data.
        var home = Directory.CreateTempSubdirectory().FullName;
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "part.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["HOME"] = home;
        start.Environment["XDG_DATA_HOME"] = home;
        using var host = Process.Start(start)!;
        // The request is framed the way the host expects, and flushed so the host sees it at once.
        await host.StandardInput.BaseStream.WriteAsync(Frame("{\"Transaction\":\"1\",\"RPC\":{\"Type\":\"SetBrowserRequest\"}}"));
        await host.StandardInput.BaseStream.FlushAsync();

        var reply = await new BrowserStreamService(host.StandardOutput.BaseStream, Stream.Null).ReadData(new());
        await host.WaitForExitAsync();

        // With no agent, the reply is an error whose Source is the host's top-level entry point.
        Assert.Equal("<Main>$", JsonDocument.Parse(reply).RootElement.GetProperty("Source").GetString());
        Assert.Equal(1, host.ExitCode);
    }
}
