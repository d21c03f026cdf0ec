using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MySafe.Tests;

internal static class TestSetup
{
    /// <summary>
    /// Every test process gets its own data folder (the user's data and local app data on this
    /// machine), so no test touches the real one.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryDataFolder()
    {
        var root = Path.Combine(Path.GetTempPath(), "mysafe-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
        // The credential stand-in reads the native environment, which the call above leaves alone.
        setenv("XDG_DATA_HOME", root, 1);
    }

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);
}
