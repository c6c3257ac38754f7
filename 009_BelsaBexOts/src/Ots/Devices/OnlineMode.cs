namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// The communication state of a device. OnLine and Normal are other spellings of Online, and
    /// UnknownState of Unknown.
    /// </summary>
    public enum OnlineMode
    {
        Offline,
        Online,
        Connecting,
        LoggingOnline,
        ReConnect,
        ForceOnline,
        Wait,
        Disconnected,
        Unknown,
        OnLine = Online,
        Normal = Online,
        UnknownState = Unknown
    }
}
