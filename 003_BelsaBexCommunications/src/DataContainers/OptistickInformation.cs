/*
 * Holds an Optistick's identity and version details and works out capability flags from the
 * application version, application SVN and security setting.
 */
using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.DataContainers
{
    /// <summary>
    /// Provides Optistick specific information
    /// </summary>
    public class OptistickInformation
    {
        /// <summary>
        /// Classic Optistick application versions below this value use the old memory map.
        /// </summary>
        private const decimal OptistickNewMemoryMapVersion = 2.0M;

        /// <summary>
        /// Gets/sets the Optistick type
        /// </summary>
        public OptistickType OptistickType { get; set; }

        /// <summary>
        /// Gets/sets the Optistick primary boot loader version
        /// </summary>
        public decimal PrimaryBootLoaderVersion { get; set; }

        public int PrimaryBootLoaderRevision { get; set; }

        public int PrimaryBootLoaderSvn { get; set; }

        public int PrimaryBootLoaderChecksum { get; set; }

        public decimal AppVersion { get; set; }

        public int AppRevision { get; set; }

        public int AppSvn { get; set; }

        public ulong SerialNumber { get; set; }

        public bool IsDriveFirmwareUpdatesSupported { get; set; }

        public bool IsParameterSetEraseSupported { get; set; }

        public bool IsSecurityEnabled { get; set; }

        public bool IsOptistickClassicOldMemoryMap
        {
            get => AppVersion < OptistickNewMemoryMapVersion && OptistickType == OptistickType.OptistickClassic;
        }

        public bool CanChangePinCode
        {
            // Pin code changes need application SVN 227 or later, so an SVN of exactly 226 gives
            // false.
            get => this.AppSvn > 226;
        }

        public bool IsPairingRequired
        {
            // Pairing is required from SVN 239 upward, or at any SVN when security is enabled.
            get => this.AppSvn > 238 || this.IsSecurityEnabled;
        }
    }
}
