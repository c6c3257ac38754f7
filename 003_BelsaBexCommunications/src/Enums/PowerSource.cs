namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// What powers a drive's control board when its power stage is off.
    /// </summary>
    public enum PowerSource
    {
        NO_SOURCE = 0,
        POWER_24V = 1,
        USB_POWER = 2,
        BATTERY_BACKUP = 3,
        Battery = BATTERY_BACKUP,
    }
}
