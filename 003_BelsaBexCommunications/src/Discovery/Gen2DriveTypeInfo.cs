/*
 * Pairs a Gen2 drive type with its ID code.
 */
using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.Discovery
{
    public class Gen2DriveTypeInfo
    {
        public OptiDriveType DriveType { get; set; }

        public int IdCode { get; set; }
    }
}
