using System.Diagnostics;

namespace BrariZo.Utils
{
    public static class ProcessFactory
    {
        /// <summary>
        /// Starts a program through the shell, so it runs on its own and outlives the caller.
        /// </summary>
        public static Process? CreateProcess(string exePath, string? args, string workingDir)
        {
            return Process.Start(new ProcessStartInfo(exePath, args ?? "")
            {
                WorkingDirectory = workingDir,
                UseShellExecute = true
            });
        }
    }
}
