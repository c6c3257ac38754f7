/*
 * Numbers the Identity command's attributes from 0 in declaration order, so Unknown is 0 and
 * PowerstageSoftwareVersion 14; inserting or reordering a member shifts every later value.
 */
namespace BelsaBex.Communications.Discovery
{
    /// <summary>
    /// Attributes of the Identity command.
    /// </summary>
    public enum IdentityAttributes : byte
    {
        Unknown,
        VersionInfo,
        SerialNumber,
        SoftwareVersion,
        PowerstageSerialNumber,
        ControlboardSerialNumber,
        ProductDescriptor,
        ModelName,
        PowerstageModelName,
        ConrolboardModelName,
        OptibusVar,
        OptibusPmVar,
        BootloaderVersion,
        BootloaderVar,
        PowerstageSoftwareVersion,
    }
}
