/*
 * Outcome of checking an address; an unset value reads as Valid.
 */
namespace FieldBus
{
    public enum IpAddressValidationEnum
    {
        Valid,
        InvalidIpAddress,
        WrongSubnet,
        InvalidSubnetMask,
        ModuleAndNetworkCardIpMatch
    }
}
