using System;
using BelsaBex.UserFiles;

namespace BelsaBex.Ots.Extensions
{
    /// <summary>
    /// A firmware version as the update summary shows it.
    /// </summary>
    public static class VersionExtensions
    {
        /// <summary>
        /// How many fields the version was given with: 2, 3 or 4.
        /// </summary>
        public static int GetMaxNumberOfFields(this Version version)
        {
            return version.Revision >= 0 ? 4 : version.Build >= 0 ? 3 : 2;
        }

        /// <summary>
        /// The legacy two-part form, as IdlVersion gives it, e.g. 2.31.
        /// </summary>
        public static decimal GetLegacyVersionNumber(this Version version)
        {
            return new IdlVersion(version, string.Empty).GetLegacyVersionNumber();
        }
    }
}
