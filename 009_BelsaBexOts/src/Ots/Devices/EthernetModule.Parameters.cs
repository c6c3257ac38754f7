using System.Linq;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// The Ethernet module's own parameters, built from the definition the databases hold for the
    /// module's product (the drive type name of the definition is the product code the module
    /// reports), the newest one; none where the databases hold no definition for it.
    /// </summary>
    public partial class EthernetModule
    {
        public IParameterManager ParameterManager { get; }

        private ParameterManager CreateParameterManager(IDriveDefinitionRepro repro, ILuaService luaService)
        {
            var definition = repro?.Definitions
                .Where(d => d.DriveInformationDefinition?.DriveInfos.Any(i => i.DriveTypeName == Info.ProductCode) == true)
                .OrderByDescending(d => d.DriveInformationDefinition.DatabaseVersion.IdlVersion.Version)
                .FirstOrDefault();
            return new ParameterManager(definition ?? new OptiDriveDefinition(), null, luaService) { Device = this };
        }
    }
}
