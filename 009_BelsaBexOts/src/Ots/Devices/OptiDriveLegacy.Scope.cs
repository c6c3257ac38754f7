using BelsaBex.Ots.Scope;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// The scope of a generation 1 or 2 drive.
    /// </summary>
    public partial class OptiDriveLegacy
    {
        protected override IScopeService CreateScopeService() => new LegacyScopeService(() => Manager, () => DeviceAddress, () => OnlineMode == OnlineMode.Online, DriveType, ParameterManager, Trips);
    }
}
