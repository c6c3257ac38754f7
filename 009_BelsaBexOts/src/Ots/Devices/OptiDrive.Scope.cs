using System.Threading.Tasks;
using BelsaBex.Ots.Scope;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// The scope of a generation 3 drive, and its files through the drive's file system.
    /// </summary>
    public partial class OptiDrive
    {
        protected override IScopeService CreateScopeService() => new Gen3ScopeService(() => Manager, () => DeviceAddress, () => OnlineMode == OnlineMode.Online, ParameterManager, Trips);

        protected override Task<byte[]> ReadDriveFileAsync(string path) => Manager.ReadCustomFileAsync(DeviceAddress, path);

        protected override Task WriteDriveFileAsync(string path, byte[] data) => Manager.WriteCustomFileAsync(DeviceAddress, path, data);
    }
}
