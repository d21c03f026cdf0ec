/*
 * Appends timestamped text entries to the file at Constants.LOG_FILE and creates that file on
 * construction if it is absent. The exception overloads format the message, source, stack trace
 * and inner message as text and pass it to Log(string).
 */
using System;
using System.IO;
using System.Text;

namespace BrariZo.Services
{
    public class FileLogger : ILogger
    {
        private string? _logFileName;

        public FileLogger()
        {
            _logFileName = Constants.LOG_FILE;
            if (!File.Exists(_logFileName))
            {
                // The using disposes the handle from File.Create at once, so the file is not held
                // open between writes.
                using (File.Create(_logFileName)) { }
            }
        }

        public void Log(string message)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"{DateTime.Now}");
            sb.AppendLine($"{message}");
            string msg = sb.ToString();
            try
            {
                // Each call opens the file in append mode and closes it again. Any write failure
                // is swallowed, so logging never throws from here.
                using (StreamWriter sw = new StreamWriter(_logFileName!, true))
                {
                    sw.WriteLine(msg);
                }
            }
            catch
            {
            }
        }

        public void Log(Exception exception)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Message: {exception.Message}");
            sb.AppendLine($"Source: {exception.Source}");
            sb.AppendLine($"Stack Trace: {exception.StackTrace}");
            // Only one level of inner exception is recorded, and only its message.
            if (exception.InnerException != null)
                sb.AppendLine($"Inner Exception: {exception.InnerException.Message}");
            Log(sb.ToString());
        }

        public void Log(Exception exception, string message)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"{message}");
            sb.AppendLine($"Message: {exception.Message}");
            sb.AppendLine($"Source: {exception.Source}");
            sb.AppendLine($"Stack Trace: {exception.StackTrace}");
            if (exception.InnerException != null)
                sb.AppendLine($"Inner Exception: {exception.InnerException.Message}");
            Log(sb.ToString());
        }
    }
}
