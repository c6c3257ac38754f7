namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Status and control register bits of a Gen2 drive, gathered from the drive's registers.
    /// </summary>
    [Flags]
    public enum ConfigurationRegisterFlags
    {
        Undefined = 0,
        KeypadSpeedEnabled = 1 << 0,
        DigitalPotSettable = 1 << 1,
        External24V = 1 << 2,
        UnderVoltsTrip = 1 << 3,
        StopRequestSet = 1 << 4,
        OverLoad = 1 << 5,
        MasterControl = 1 << 6,
        ReverseFlag = 1 << 7,
        InternalCommsLoss = 1 << 8,
        TerminalControlMode = 1 << 9,
        DigitalPotToggleEnabled = 1 << 10,
        TerminalReverseEnabled = 1 << 11,
        HomingModeActivated = 1 << 12,
        FireModeActive = 1 << 13,
        BypassModeActive = 1 << 14,
        ServiceDue = 1 << 15,
        FoldBackActive = 1 << 16,
        HandModeSet = 1 << 17,
        UserDigitalFunction = 1 << 18,
        /// <summary>The drive runs on its external 24 V supply, so its power stage cannot be updated.</summary>
        POWER_UPDATE_DISABLED = External24V,
    }
}
