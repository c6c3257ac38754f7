namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A device that may hold a saved set of user default values; HasUserDefaults is announced by
    /// PropertyChanged where the device raises it.
    /// </summary>
    public interface IHasUserDeaults
    {
        bool HasUserDefaults { get; }
    }
}
