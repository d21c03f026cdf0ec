using BrariZo.Services;
using BrariZo.Utils;
using System.Diagnostics;

internal class Program
{
    private static async Task<int> Main(string[] args)
    {
        BrowserStreamService _browserStreamService = new();
        ILocalServer _localServer = new SocketServer();
        ICredentialService? _credentialService = new CredentialService();
        IExternalPairingService _externalPairingService = new ExternalPairingService(_credentialService);
        MessageService _messageService = new(_browserStreamService, _localServer, _externalPairingService);

        CancellationTokenSource? cancel = null;
        try
        {
            // Read the parent and grandparent first. When a grandparent is found, the loop watches
            // it instead of the direct parent, so relaying runs as long as that outer process
            // lives.
            var parentProcess = _browserStreamService.GetParentProcess();
            var grandParentProcess = _browserStreamService.GetParentProcess(parentProcess.Id);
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
                byte[] browserMessage = await _browserStreamService.ReadData(cancel);
                if (browserMessage.Length == 0)
                {
                    // An empty read means nothing to relay; the pause keeps the loop from
                    // spinning.
                    Thread.Sleep(100);
                }
                else
                {
                    // Checked before every non-empty message, so the agent is started again if it
                    // stops between messages.
                    var processes = Process.GetProcessesByName("GalviDex");
                    if (!processes.Any())
                    {
                        var agentPath = Path.Join(AppContext.BaseDirectory, "GalviDex.exe");

                        if (!File.Exists(agentPath))
                        {
                            await _browserStreamService.WriteErrorMessage("<Main>$");
                            // Returns without running DisconnectClient below; the exit code is 1.
                            return 1;
                        }

                        ProcessFactory.CreateProcess(agentPath, null, AppContext.BaseDirectory);           
                    }

                    await _messageService.ProcessExtensionMessage(browserMessage, cancel);
                    
                    Thread.Sleep(100);
                    cancel.Dispose();
                }
            } 
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, nameof(Main));
            await _messageService.DisconnectBrowser();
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

        async Task DisconnectClient()
        {
            await _messageService.DisconnectBrowser();
            await _localServer.StopAsync();
        }
    }
}
