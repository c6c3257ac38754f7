namespace BelsaBex.Ots.Models
{
    /// <summary>
    /// A supply voltage that can be chosen for a virtual drive.
    /// </summary>
    public class VoltageInformation
    {
        public int Voltage { get; set; }

        public bool IsSinglePhase { get; set; }
    }
}
