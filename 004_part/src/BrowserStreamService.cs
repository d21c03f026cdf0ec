using BrariZo.IO;
using System.Diagnostics;
using System.Management;
using System.Text.Json;

/// <summary>
/// The browser's native-messaging channel: every message, both ways, is a 4-byte little-endian
/// length and then that many bytes of UTF-8 JSON; the browser writes to stdin and reads stdout.
/// </summary>
public class BrowserStreamService
{
    private readonly Stream _input;
    private readonly Stream _output;
    private readonly SemaphoreSlim _writeLock = new(1, 1);

    public BrowserStreamService(Stream? input = null, Stream? output = null)
    {
        _input = input ?? Console.OpenStandardInput();
        _output = output ?? Console.OpenStandardOutput();
    }

    public Process GetParentProcess() => GetParentProcess(Environment.ProcessId)!;

    /// <summary>
    /// Returns null when the process has no parent or the parent is no longer running.
    /// </summary>
    public Process? GetParentProcess(int pid)
    {
        try
        {
            // /proc/<pid>/stat is "pid (name) state ppid ...", and the name may hold spaces.
            int parentId = OperatingSystem.IsWindows()
                ? GetWindowsParentId(pid)
                : int.Parse(File.ReadAllText($"/proc/{pid}/stat").Split(')')[^1].Split(' ')[2]);
            return parentId == 0 ? null : Process.GetProcessById(parentId);
        }
        catch
        {
            return null;
        }
    }

    private static int GetWindowsParentId(int pid) =>
        (int)(uint)new ManagementObject($"win32_process.handle='{pid}'")["ParentProcessId"];

    /// <summary>
    /// Reads one message from the browser. Returns an empty array at the end of the input.
    /// </summary>
    public async Task<byte[]> ReadData(CancellationTokenSource cancel)
    {
        return await MessageFrame.ReadAsync(_input, cancel.Token) ?? [];
    }

    /// <summary>
    /// Writes one message to the browser. Replies and the phone's messages may arrive at once, so
    /// writes are taken one at a time.
    /// </summary>
    public async Task WriteData(byte[] message)
    {
        var frame = MessageFrame.Create(message);
        await _writeLock.WaitAsync();
        try
        {
            await _output.WriteAsync(frame);
            await _output.FlushAsync();
        }
        finally
        {
            _writeLock.Release();
        }
    }

    /// <summary>
    /// Tells the extension that the host failed in <paramref name="source"/>, as
    /// {"Type":"ErrorResponse","Source":"..."}.
    /// </summary>
    public Task WriteErrorMessage(string source) =>
        WriteData(JsonSerializer.SerializeToUtf8Bytes(new { Type = "ErrorResponse", Source = source }));
}
