/*
 * Four configuration states for an interface, with Unknown as the fallback name.
 */
namespace FieldBus.EIP.Enums
{
    internal enum InterfaceConfigStatusEnum
    {
        NotConfigured,
        BootpOrDhcpOrStored,
        FromHardware,
        Unknown
    }
}
