/*
 * Implements ILogger with methods that discard every message and exception and write nothing.
 */
using System;

namespace BrariZo.Services
{
    public class FakeLogger : ILogger
    {
        public void Log(string message)
        {
        }

        public void Log(Exception exception, string message)
        {
        }

        public void Log(Exception exception)
        {
        }
    }
}
