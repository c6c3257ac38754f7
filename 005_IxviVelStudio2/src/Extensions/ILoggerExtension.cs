/*
 * Logs tracked events at debug level and forwards events and exceptions to the ITelemetryService
 * resolved from AppHost.Instance on every call. The telemetry event name is eventName formatted
 * with objects.
 */
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Services;

namespace IxviVelStudio2.Extensions;

public static class ILoggerExtension
{

    public static void TrackEvent(this ILogger logger, string eventName, params object[] objects)
    {
        logger.LogDebug("Tracked event - "+eventName,objects);
        AppHost.Instance.GetRequiredService<ITelemetryService>().TrackEvent(string.Format(eventName, objects));
    }

    public static void TrackCrash(this ILogger logger, Exception ex)
    {
        AppHost.Instance.GetRequiredService<ITelemetryService>().TrackException(ex);
    }

}
