using System;

namespace TorvoTor.Logging
{
    /// <summary>
    /// The logger that the library's caller hands in.
    /// </summary>
    public interface ILoggerService
    {
        void LogDebug(Exception exception);
        void LogDebug(string message);
        void LogInfo(string message);
        void LogWarning(Exception exception);
        void LogError(Exception exception);
        void LogCritical(Exception exception);
    }
}
