using System;
using System.Collections.Generic;
using TorvoTor.Logging;

namespace TorvoTor.Licensing.Core.Tests
{
    /// <summary>
    /// Keeps what the library logs, so a test can see why a call failed.
    /// </summary>
    public class TestLogger : ILoggerService
    {
        public List<string> Messages { get; } = new List<string>();

        public void LogDebug(Exception exception) => Messages.Add(exception.ToString());
        public void LogDebug(string message) => Messages.Add(message);
        public void LogInfo(string message) => Messages.Add(message);
        public void LogWarning(Exception exception) => Messages.Add(exception.ToString());
        public void LogError(Exception exception) => Messages.Add(exception.ToString());
        public void LogCritical(Exception exception) => Messages.Add(exception.ToString());
    }
}
