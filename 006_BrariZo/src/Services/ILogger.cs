/*
 * Logging contract that takes a message, an exception, or both.
 */
using System;

namespace BrariZo.Services
{
    public interface ILogger
    {
        void Log(string message);
        void Log(Exception exception, string message);
        void Log(Exception exception);
    }
}
