/*
 * Public result codes for module operations; Success is the first member, so an unassigned
 * FieldBusStatus reads as Success, and Unknown serves as the catch-all.
 */
namespace FieldBus
{
    public enum FieldBusStatus
    {
        Success,
        IncorrectModuleTypeForProtocol,
        NoResponseFromModule,
        ModuleDoesNotSupportCommand,
        WriteFailed,
        InvalidIpAddress,
        PasswordRequired,
        IncorrectPassword,
        NoModulesFound,
        InvalidSubnetMask,
        ModuleAndNetworkCardSameIp,
        ModuleAndNetworkCardDifferentSubnet,
        PasswordTooLong,
        HostNameTooLong,
        Unknown
    }
}
