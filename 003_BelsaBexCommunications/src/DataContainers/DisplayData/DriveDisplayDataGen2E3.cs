/*
 * Adds scaling, motor voltage, DC bus voltage and decimal output power to the shared drive display
 * fields.
 */
using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.DataContainers.DisplayData
{
    public class DriveDisplayDataGen2E3 : DriveDisplayData
    {
        public int ScalingFactor { get; set; }

        public int MotorVoltage { get; set; }

        public decimal MotorOutputPower { get; set; }

        public int DcBusVoltage { get; set; }
    }
}
