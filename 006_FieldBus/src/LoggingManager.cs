/*
 * Static front for an optional Microsoft.Extensions.Logging ILogger. Each method logs at its own
 * level, and while Logger is null every call does nothing.
 */
using System;
using Microsoft.Extensions.Logging;

namespace FieldBus
{
    public static class LoggingManager
    {
        public static ILogger Logger { get; set; }

        public static void LogCritical(String msg)
        {
            // The property is read once into a local, so the null check and the call use the same
            // logger even if Logger is replaced in between.
            var logger = Logger;
            logger?.Log(LogLevel.Critical, msg);
        }
        public static void LogDebug(String msg)
        {
            var logger = Logger;
            logger?.Log(LogLevel.Debug, msg);
        }
        public static void LogError(String msg)
        {
            var logger = Logger;
            logger?.Log(LogLevel.Error, msg);
        }
        public static void LogInformation(String msg)
        {
            var logger = Logger;
            logger?.Log(LogLevel.Information, msg);
        }
        public static void LogWarning(String msg)
        {
            var logger = Logger;
            logger?.Log(LogLevel.Warning, msg);
        }
    }
}
