using System.Threading.Tasks;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A generation 1 or 2 drive's user defaults (its ODUser set), through the legacy drive manager.
    /// </summary>
    public partial class OptiDriveLegacy
    {
        protected override Task SaveUserDefaultsAsync() => Manager.SaveUserDefaultsInDriveAsync(DeviceAddress);

        protected override Task ClearUserDefaultsAsync() => Manager.ClearUserDefaultsInDriveAsync(DeviceAddress);
    }
}
