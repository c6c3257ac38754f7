/*
 * Names four ways an interface can get its address; Unknown marks none of the three.
 */
namespace FieldBus.EIP.Enums
{
    internal enum ConfigurationMethodEnum
    {
        StaticIp,
        BootP,
        Dhcp,
        Unknown
    }
}
