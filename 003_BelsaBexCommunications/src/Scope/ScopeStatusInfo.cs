/*
 * Status bits of a scope byte; bit 4 is unused.
 */
using System;

namespace BelsaBex.Communications.Scope;

[Flags]
public enum ScopeStatusInfo : byte
{
    /// <summary>
    /// This member is zero, so HasFlag(IsContinuous) is always true; test it as no bits being set.
    /// </summary>
    IsContinuous = 0,
    IsTriggerRequested = (1 << 0),
    IsTriggerStarted = (1 << 1),
    IsEventDetected = (1 << 2),
    IsTriggerDataReady = (1 << 3),
    IsPreTriggerBufferFull = (1 << 5),
    IsPreTriggerReady = (1 << 6),
    IsDataValid = (1 << 7)
}
