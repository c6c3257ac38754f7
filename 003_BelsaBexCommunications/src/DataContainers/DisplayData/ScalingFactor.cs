/*
 * Defines two Gen2 display data containers that extend the shared drive fields. One works out the
 * applied motor voltage from a raw voltage and a display factor. The other carries speed range
 * scaling, scaling registers and DC bus voltage.
 */
using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.DataContainers.DisplayData
{
    /// <summary>
    /// Provides scaling factors, variants are Gen2 specific (0x1067)
    /// </summary>
    public class DriveDisplayDataGen2E2 : DriveDisplayData
    {
        public int ScalingFactor { get; set; }

        public int MotorVoltage { get; set; }

        public int VoltageDisplayFactor { get; set; }

        public int AppliedMotorVoltage
        {
            get
            {
                // Multiplication binds tighter than the shift, so the factor acts as a 16.16
                // fixed-point multiplier: 400 * 32768 >> 16 gives 200.
                return this.MotorVoltage * this.VoltageDisplayFactor >> 16;
            }
        }

        public int DcBusVoltage { get; set; }
    }

    /// <summary>
    /// Gen2 P2 Drive data
    /// </summary>
    public class DriveDisplayDataGen2P2 : DriveDisplayData
    {
        public int SpeedRangeScaling { get; set; }

        public decimal MotorOutputPower { get; set; }

        public int ScalingValueDisplayControlRegister { get; set; }

        public int ScalingValue1 { get; set; }

        public int ScalingValue2 { get; set; }

        public int DcBusVoltage { get; set; }
    }
}
