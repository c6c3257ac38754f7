/*
 * Wraps an Application Insights TelemetryClient with exception and event tracking and an Exit
 * call.
 */
using System;
using Microsoft.ApplicationInsights;

namespace IxviVelStudio2.Services;

public interface ITelemetryService
{
    public TelemetryClient Client { get; }

    void TrackException(Exception ex);

    void TrackEvent(string eventName);

    void Exit();
}
