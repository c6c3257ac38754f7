using System.Collections.Generic;
using BelsaBex.Ots.Models;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Devices.Services
{
    /// <summary>
    /// The choices of the virtual drive set-up, each narrowed by those made before it: drive type,
    /// database version, power unit, supply voltage, power and frame size.
    /// </summary>
    public interface IVirtualDriveSetupModel
    {
        IEnumerable<DriveTypeInformation> DriveTypes(OrderBy orderBy);

        /// <summary>
        /// The database versions that define the drive type, newest first.
        /// </summary>
        IEnumerable<IdlVersion> GetAvailableVersions(DriveTypeInformation driveType);

        IEnumerable<VoltageInformation> GetVoltages(DriveTypeInformation driveType, IdlVersion version, bool isKw);

        IEnumerable<PowerInformation> GetPowers(DriveTypeInformation driveType, IdlVersion version, bool isKw, VoltageInformation voltage);

        IEnumerable<int> GetSizes(DriveTypeInformation driveType, IdlVersion version, VoltageInformation voltage, PowerInformation power);

        /// <summary>
        /// The rating all the choices name; null if there is none.
        /// </summary>
        Rating GetSelectedDriveRating(DriveTypeInformation driveType, IdlVersion version, bool isKw, VoltageInformation voltage, PowerInformation power, int size);

        /// <summary>
        /// The generation 3 definition of the drive type at the version; null if it is not one.
        /// </summary>
        OptiDriveDefinition GetDefinition(DriveTypeInformation driveType, IdlVersion version);

        /// <summary>
        /// The generation 1/2 definition of the drive type at the version; null if it is not one.
        /// </summary>
        OptiDriveDefinition GetLegacyDefinition(DriveTypeInformation driveType, IdlVersion version);
    }
}
