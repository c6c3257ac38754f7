namespace BelsaBex.Ots.Devices.Services
{
    /// <summary>
    /// A drive type the definitions offer for a virtual drive.
    /// </summary>
    public class DriveTypeInformation
    {
        public string TypeName { get; set; } = string.Empty;

        public override string ToString() => TypeName;
    }
}
