using System;
using System.Collections.Generic;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// The drive definitions of the databases folder.
    /// </summary>
    public interface IDriveDefinitionRepro
    {
        /// <summary>
        /// Raised once the databases folder has been read.
        /// </summary>
        event EventHandler FinishedInitialising;

        /// <summary>
        /// The databases folder the definitions are read from.
        /// </summary>
        string DatabasePath { get; }

        /// <summary>
        /// Every definition read; waits for the reading to finish.
        /// </summary>
        IReadOnlyList<OptiDriveDefinition> Definitions { get; }

        /// <summary>
        /// The definition of a drive type at a database version: that version, else the newest
        /// one below it; null if there is none.
        /// </summary>
        OptiDriveDefinition GetDefinition(ushort driveIdCode, IdlVersion databaseVersion);

        /// <summary>
        /// A rating of the definition's drive by its code; null if the definition has none.
        /// </summary>
        Rating GetRating(OptiDriveDefinition definition, ushort ratingCode);
    }
}
