namespace BelsaBex.Communications.Utils
{
    /// <summary>
    /// Utilities for drive based calculations
    /// </summary>
    public static class DriveUtils
    {
        /// <summary>
        /// Determines if a drive is a coolvert by drive code
        /// </summary>
        public static bool IsDriveCoolvert(ushort driveCode)
        {
            // True when the low byte is 0xFF and the top nibble is 1, except when the second
            // nibble is 4; e.g. 0x12FF is true, 0x14FF is false.
            return ((driveCode & 0xF0FF) == 0x10FF) && ((driveCode & 0x0F00) != 0x400);
        }

        /// <summary>
        /// Determines if a drive is a Valrira by drive code: 0x14FF, the code of the coolvert
        /// family that IsDriveCoolvert leaves out.
        /// </summary>
        public static bool IsDriveValrira(ushort driveCode)
        {
            return driveCode == 0x14FF;
        }
    }
}
