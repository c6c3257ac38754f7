using BelsaBex.UserFiles;

namespace BelsaBex.Ots.Models
{
    /// <summary>
    /// A drive power rating that can be chosen for a virtual drive.
    /// </summary>
    public class PowerInformation
    {
        public decimal Power { get; set; }

        public PowerUnitXml PowerUnit { get; set; }
    }
}
