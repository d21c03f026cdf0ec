using BrariZo.Services;

namespace BrariZo.Utils
{
    /// <summary>
    /// Static access to the file log, for the programs without dependency injection.
    /// </summary>
    public static class Logger
    {
        private static readonly Lazy<ILogger> _logger = new(() => new FileLogger());

        public static void Log(string message) => _logger.Value.Log(message);

        public static void LogException(Exception exception, string source) => _logger.Value.Log(exception, source);
    }
}
