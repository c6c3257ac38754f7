/*
 * Passes the library's internal log calls to whichever delegates the host application assigns.
 * Each internal helper forwards its message and arguments unchanged to the matching delegate
 * property, so nothing is written until a delegate is set.
 */
using System;

namespace BelsaBex.Communications;

public static class BelsaBexCommunicationsLogger
{
    public delegate void LogMessageWithArgs(string message, params object[] args);

    public delegate void LogErrorMessageWithArgs(Exception exception, string message, params object[] args);

    public static LogMessageWithArgs? LogTraceMethod { get; set; }

    public static LogMessageWithArgs? LogInformationMethod { get; set; }

    public static LogErrorMessageWithArgs? LogErrorExceptionMethod { get; set; }

    public static LogMessageWithArgs? LogErrorMethod { get; set; }

    internal static void LogInformation(string message, params object[] args)
    {
        // With no delegate assigned, the null-conditional call does nothing, so logging is
        // optional and a missing sink causes no error.
        LogInformationMethod?.Invoke(message, args);
    }

    internal static void LogError(string message, params object[] args)
    {
        LogErrorMethod?.Invoke(message, args);
    }

    internal static void LogError(Exception exception, string message, params object[] args)
    {
        LogErrorExceptionMethod?.Invoke(exception, message, args);
    }

    internal static void LogTrace(string message, params object[] args)
    {
        LogTraceMethod?.Invoke(message, args);
    }
}
