using BelsaBex.Communications.Enums;
using BelsaBex.Ots.Enums;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using BelsaBex.Ots.Devices.Services;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A generation 3 drive.
    /// </summary>
    public partial class OptiDrive : DriveBase
    {
        public OptiDrive(OptiDriveDefinition definition, Rating rating, string driveTypeName, ILuaService luaService, IParameterFavouritesService favourites, DriveSource source)
            : base(definition, rating, driveTypeName, luaService, favourites, source)
        {
            // An Ethernet module attached to the drive (as a scan attaches the one it was found behind) is fitted to it.
            ConnectedOptions.CollectionChanged += (_, e) =>
            {
                foreach (var module in e.NewItems?.OfType<EthernetModule>() ?? Enumerable.Empty<EthernetModule>())
                {
                    module.FitTo(this);
                }
            };
        }

        public override OptiDriveType DriveType => OptiDriveType.P3;

        public override int Generation => 3;
    }
}
