using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.DataContainers.DisplayData
{
    // Drive Data from Gen1 Drives...
    public class DriveDisplayDataGen1 : DriveDisplayData
    {
        /// <summary>
        /// Display values read from a Gen1 drive. The scaling fields stay zero until they are read.
        /// </summary>
        public int SpeedRangeScaling { get; set; }

        public int MotorOutputPower { get; set; }

        public PowerUnit PowerUnit { get; set; }

        /// <summary>
        /// Drive maximum speed (from the gen1 perspective) - used in conjunction with Scaling Value
        /// e.g we are actually (maxSpeed * maxScaling) or scaling + 1.
        /// Register, 0x32, 0 - 65535
        /// </summary>
        public int MaximumSpeed { get; set; }

        /// <summary>
        /// Drive Digital input Relay/Error Relay
        /// Register 0x21
        /// </summary>
        public int DigitalInput { get; set; }

        /// <summary>
        /// Drive Relay Status
        /// Register 0x2E
        /// </summary>
        public int RelayStatus { get; set; }

        /// <summary>
        /// Drive Control Mode
        /// Register 0x23
        /// </summary>
        public int ControlMode { get; set; }
    }
}
