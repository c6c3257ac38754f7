using System;
using System.Collections.Generic;
using BelsaBex.Communications.Enums;
using BelsaBex.Ots.Enums;
using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A drive of a project: its identity, rating and database, and its parameters.
    /// </summary>
    public partial interface IDrive : IDevice
    {
        #region Identity
        string Name { get; set; }

        /// <summary>
        /// Tells the drives of the program apart, e.g. for the messages between views.
        /// </summary>
        string GuidString { get; set; }

        string DriveTypeName { get; }

        OptiDriveType DriveType { get; }

        /// <summary>
        /// The drive type's code, which with the database version selects its definition.
        /// </summary>
        ushort IdCode { get; }

        string SerialNumber { get; }

        string ProductModelCode { get; }

        Rating Rating { get; }

        int Generation { get; }

        /// <summary>
        /// The version of the definition the parameters are built from.
        /// </summary>
        IdlVersionXml DatabaseVersion { get; }

        /// <summary>
        /// The database version the drive itself reports; may be below DatabaseVersion.
        /// </summary>
        IdlVersionXml DrivesActualDatabaseVersion { get; }

        IdlVersionXml IoVersion { get; }

        IdlVersionXml PowerVersion { get; }

        DriveSource DriveSource { get; }
        #endregion

        #region Parameters
        IParameterManager ParameterManager { get; }

        /// <summary>
        /// The parameter file the drive was opened from or last saved to.
        /// </summary>
        string ParameterFilePath { get; set; }

        string ScopeFilePath { get; set; }

        event EventHandler<ParameterWriteFailedEventArgs> OnParameterWriteFailed;

        /// <summary>
        /// Whether this drive can take over the parameters of the other one.
        /// </summary>
        DriveCloneStatus CheckForCompatiblity(IDrive other);
        #endregion

        /// <summary>
        /// The trip codes the drive's definition lists.
        /// </summary>
        IEnumerable<Trip> Trips { get; }

        /// <summary>
        /// The drive's identity as a parameter or scope file stores it.
        /// </summary>
        DriveRecord GetDriveRecord();
    }
}
