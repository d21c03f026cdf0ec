/*
 * Relays messages from the browser stream to a local agent for as long as the launching process
 * lives. The services are built once up front, and the message service receives the browser
 * stream, the local server and the pairing service. Each loop pass reads one message and starts
 * the agent executable from the app directory if no process with its name is running. It then
 * hands the message to the message service with a fresh cancellation source. The browser is
 * disconnected and the local server stopped both on normal exit and from the process-exit handler.
 */
using BrariZo.Services;
using BrariZo.Utils;
using System.Diagnostics;

internal class Program
{
    private static async Task<int> Main(string[] args)
    {
        BrowserStreamService browserStreamService = new();
        ILocalServer localServer = new SocketServer();
        ICredentialService credentialService = new CredentialService();
        IExternalPairingService externalPairingService = new ExternalPairingService(credentialService);
        MessageService messageService = new(browserStreamService, localServer, externalPairingService);

        CancellationTokenSource? cancel = null;
        try
        {
            // The grandparent is watched when one is found, otherwise the direct parent, and the
            // loop ends once that process has exited.
            var parentProcess = browserStreamService.GetParentProcess();
            var grandParentProcess = browserStreamService.GetParentProcess(parentProcess.Id);
            if (grandParentProcess != null)
            {
                parentProcess = grandParentProcess;
            }
            
            // Disconnects the browser and stops the local server even if the process exits without
            // leaving the loop.
            // The handler waits for both, since the process ends as soon as it returns.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                Logger.Log("App Closed by: " + sender);
                DisconnectClient().GetAwaiter().GetResult();
            };

            while (!parentProcess.HasExited)
            {
                cancel = new CancellationTokenSource();
                byte[] browserMessage = await browserStreamService.ReadData(cancel);
                // An empty read counts as no message, so the loop waits 100 ms and polls again.
                if (browserMessage.Length == 0)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    var processes = Process.GetProcessesByName("GalviDex");
                    if (!processes.Any())
                    {
                        var agentPath = Path.Join(AppContext.BaseDirectory, "GalviDex.exe");

                        if (!File.Exists(agentPath))
                        {
                            // A missing agent executable ends the program with code 1; the
                            // process-exit handler still disconnects the browser.
                            await browserStreamService.WriteErrorMessage("<Main>$");
                            return 1;
                        }

                        ProcessFactory.CreateProcess(agentPath, null, AppContext.BaseDirectory);           
                    }

                    await messageService.ProcessExtensionMessage(browserMessage, cancel);
                    
                    Thread.Sleep(100);
                    cancel.Dispose();
                }
            } 
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, nameof(Main));
            await messageService.DisconnectBrowser();
        }
        finally
        {
            if (cancel != null)
            {
                cancel.Dispose();
            }
        }

        await DisconnectClient();
        return 0;

        // Shared by the exit handler and the normal end, and it disconnects the browser before
        // stopping the server.
        async Task DisconnectClient()
        {
            await messageService.DisconnectBrowser();
            await localServer.StopAsync();
        }
    }
}
