/*
 * Builds a generation 1 or 2 drive from a definition. The generation comes from the caller and is
 * 2 unless given. The drive type is not stored: each read works it out from the id code through
 * LegacyOptidriveManager.
 */
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Ots.Enums;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using BelsaBex.Ots.Devices.Services;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A generation 1 or 2 drive; its type follows from its drive code.
    /// </summary>
    public partial class OptiDriveLegacy : DriveBase
    {
        public OptiDriveLegacy(OptiDriveDefinition definition, Rating rating, string driveTypeName, ILuaService luaService, IParameterFavouritesService favourites, DriveSource source, int generation = 2)
            : base(definition, rating, driveTypeName, luaService, favourites, source)
        {
            Generation = generation;
        }

        public override OptiDriveType DriveType => LegacyOptidriveManager.GetDriveTypeFromDriveCode(IdCode);

        public override int Generation { get; }
    }
}
