using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.DataContainers.DisplayData
{
    // Generic data for all drives Gen1 & 2.
    public abstract class DriveDisplayData
    {
        /// <summary>
        /// Drive motor current
        /// </summary>
        public decimal MotorCurrent { get; set; }

        /// <summary>
        /// Drive motor speed.
        /// </summary>
        public int MotorSpeed { get; set; }

        /// <summary>
        /// Drive motor pole pairs
        /// </summary>
        public int MotorPolePairs { get; set; }

        /// <summary>
        /// Drive temperature
        /// </summary>
        public int DriveTemperature { get; set; }
    }
}
