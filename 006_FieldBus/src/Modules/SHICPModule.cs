/*
 * Represents a module that answered the secure scan, and lets the caller change its network
 * settings or make it wink. Each command first broadcasts a seed request built from the PC and
 * module MAC addresses, then sends the command itself through
 * TorrelioHelper.SendAndReceiveWithAuth. The type of the reply is then mapped to a FieldBusStatus.
 * Reconfiguration checks every address locally before any packet goes out, and configuration and
 * wink replies share one error-code mapping.
 */
using System.Net;
using FieldBus.Torrelio;
using FieldBus.Torrelio.SHICP;

namespace FieldBus.Modules;

public class SHICPModule : HICPModule
{
    /// <summary>
    /// Only a secure scan reply carries the wink flag and the host name and password length limits.
    /// For any other ScanResponse the module is marked not winkable and the limits are not set
    /// here.
    /// </summary>
    internal SHICPModule(ScanResponse scanData, IPAddress networkCardAddress) : base(scanData, networkCardAddress)
    {
        if (scanData is ModuleScanResponse secureScanData)
        {
            IsWinkable = secureScanData.IsWinkable;
            MaxHostNameLength = secureScanData.HostNameMaxLength;
            MaxPasswordLength = secureScanData.PasswordMaxLength;
        }
        else
        {
            IsWinkable = false;
        }
    }


    /// <summary>
    /// Set by the scanner to the MAC of the network card the scan left from. It is the source
    /// address of the seed request and the wink, while ReconfigureModule puts the new-settings
    /// object's own PcMacAddress into the configuration message.
    /// </summary>
    public byte[] PcMacAddress { get; internal set; }

    /// <summary>
    /// Turns the hyphen-separated hex text of MacAddress into one byte per part, e.g.
    /// "0A-1B-2C-3D-4E-5F" gives {0x0A, 0x1B, 0x2C, 0x3D, 0x4E, 0x5F}. The length follows the
    /// number of parts, and a part that is not hex makes Convert.ToInt32 throw.
    /// </summary>
    private byte[] ModuleMacAddress()
    {
        var macParts = MacAddress.Split('-');
        var macBytes = new byte[macParts.Length];
        for (var idx = 0; idx < macParts.Length; idx++)
        {
            var macPart = macParts[idx];
            macBytes[idx] = (byte)Convert.ToInt32(macPart, 16);
        }

        return macBytes;
    }

    /// <summary>
    /// Validation runs in three stages before anything is sent: the module IP on its own, then the
    /// mask, gateway and DNS texts, then the IP against the card, gateway and mask. The result then
    /// comes from the type of the final reply.
    /// </summary>
    public override FieldBusStatus ReconfigureModule(Module newModuleDetails)
    {
        if (newModuleDetails is not SHICPModule moduleWithNewSettings)
            return FieldBusStatus.IncorrectModuleTypeForProtocol;

        var ipCheckStatus = IpAddressHelper.ParseIpAddress(moduleWithNewSettings.IpAddress, out var parsedIpAddress);
        switch (ipCheckStatus)
        {
            case IpAddressValidationEnum.Valid:
                //Pass
                break;
            case IpAddressValidationEnum.InvalidIpAddress:
                return FieldBusStatus.InvalidIpAddress;
            case IpAddressValidationEnum.WrongSubnet:
                return FieldBusStatus.ModuleAndNetworkCardDifferentSubnet;
            case IpAddressValidationEnum.InvalidSubnetMask:
                return FieldBusStatus.InvalidSubnetMask;
            case IpAddressValidationEnum.ModuleAndNetworkCardIpMatch:
                return FieldBusStatus.ModuleAndNetworkCardSameIp;
            default:
                // An unexpected validation value stops an attached debugger and otherwise reports
                // Unknown; the second check repeats this pattern.
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                return FieldBusStatus.Unknown;
        }

        // A malformed mask, gateway or DNS address returns a status before anything is sent.
        if (!IPAddress.TryParse(moduleWithNewSettings.SubnetMask, out var subnetMask))
        {
            return FieldBusStatus.InvalidSubnetMask;
        }
        if (!IPAddress.TryParse(moduleWithNewSettings.Gateway, out var gateway) ||
            !IPAddress.TryParse(moduleWithNewSettings.Dns1, out var dns1) ||
            !IPAddress.TryParse(moduleWithNewSettings.Dns2, out var dns2))
        {
            return FieldBusStatus.InvalidIpAddress;
        }

        // Validation uses the card address stored on the new-settings object, and the send below
        // uses that same address rather than this instance's NetworkCardAddress.
        var getNicIp = moduleWithNewSettings.NetworkCardAddress;

        var ipValidStatus = IpAddressHelper.ValidateIpSettings(getNicIp, parsedIpAddress, gateway, subnetMask);
        switch (ipValidStatus)
        {
            case IpAddressValidationEnum.Valid:
                //Pass
                break;
            case IpAddressValidationEnum.InvalidIpAddress:
                return FieldBusStatus.InvalidIpAddress;
            case IpAddressValidationEnum.WrongSubnet:
                return FieldBusStatus.ModuleAndNetworkCardDifferentSubnet;
            case IpAddressValidationEnum.InvalidSubnetMask:
                return FieldBusStatus.InvalidSubnetMask;
            case IpAddressValidationEnum.ModuleAndNetworkCardIpMatch:
                return FieldBusStatus.ModuleAndNetworkCardSameIp;
            default:
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
                return FieldBusStatus.Unknown;
        }

        //First send an auth request to get the seed.
        var authChallengeRequest = new AuthChallengeRequest(PcMacAddress, ModuleMacAddress());

        //Send the config request
        var newPassword = !moduleWithNewSettings.SetNewPassword ? null : moduleWithNewSettings.NewPassword ?? "";

        // newPassword is null when SetNewPassword is false, and an empty string when it is true
        // but NewPassword is null. A null IsDhcpEnabled is sent as false. The leading four zero
        // bytes are passed before any seed is known; SendAndReceiveWithAuth hands the seed to
        // UpdateChallengeBytes before sending.
        var configureModuleMessage = new ModuleConfiguration(new byte[4],
            moduleWithNewSettings.PcMacAddress,
            ModuleMacAddress(),
            parsedIpAddress,
            subnetMask,
            gateway,
            dns1,
            dns2,
            moduleWithNewSettings.IsDhcpEnabled ?? false,
            moduleWithNewSettings.HostName,
            newPassword,
            moduleWithNewSettings.Password);

        // Both steps share one socket. If the seed reply is missing or of another type, that reply
        // (possibly null) is returned as is and no configuration is sent.
        var hicpMessage = TorrelioHelper.SendAndReceiveWithAuth(moduleWithNewSettings.NetworkCardAddress, authChallengeRequest, configureModuleMessage, true);

        switch (hicpMessage)
        {
            // Invalid and PasswordError map directly, ErrorMsgReceived defers to the error code,
            // and any other status throws.
            case ModuleConfigurationResponse configResponse:
                return configResponse.ConfigurationStatus switch
                {
                    ConfigWriteStatus.Success => FieldBusStatus.Success,
                    ConfigWriteStatus.Invalid => FieldBusStatus.WriteFailed,
                    ConfigWriteStatus.PasswordError => FieldBusStatus.IncorrectPassword,
                    ConfigWriteStatus.ErrorMsgReceived =>
                        ConvertShicpErrorCodeToStatus(configResponse.ErrorCode),
                    _ => throw new ArgumentOutOfRangeException($"{configResponse.ConfigurationStatus}"),
                };
            case AuthChallengeResponse:
                return FieldBusStatus.PasswordRequired;
            // Null, from a failed socket setup, a failed send or a wait that timed out, lands
            // here, as does any other reply type.
            default:
                return FieldBusStatus.NoResponseFromModule;
        }
    }

    /// <summary>
    /// Used for both configuration and wink replies. NoError maps to Success, so a wink reply
    /// without an error reports success, and any code not listed throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static FieldBusStatus ConvertShicpErrorCodeToStatus(ShicpErrorCodes errorCode)
    {
        return errorCode switch
        {
            ShicpErrorCodes.RequestRejected => FieldBusStatus.WriteFailed,
            ShicpErrorCodes.AuthenticationFailed => FieldBusStatus.IncorrectPassword,
            ShicpErrorCodes.AuthenticationRequired => FieldBusStatus.PasswordRequired,
            ShicpErrorCodes.UnsupportedMessageType => FieldBusStatus.ModuleDoesNotSupportCommand,
            ShicpErrorCodes.HostNameTooLong => FieldBusStatus.HostNameTooLong,
            ShicpErrorCodes.PasswordTooLong => FieldBusStatus.PasswordTooLong,
            /*These BadConfig errors can be checked earlier. Adding this error code now in case we miss a edge case validation we need to catch and handle later*/
            ShicpErrorCodes.BadConfig => FieldBusStatus.InvalidIpAddress,
            ShicpErrorCodes.Unknown => FieldBusStatus.Unknown,
            ShicpErrorCodes.NoError => FieldBusStatus.Success,
            _ => throw new ArgumentOutOfRangeException(),
        };
    }

    /// <summary>
    /// A module that did not report wink support in its scan is refused with no traffic. Otherwise
    /// the wink carries this module's stored Password and goes through the same seed exchange as a
    /// configuration.
    /// </summary>
    public override FieldBusStatus Wink()
    {
        if (!IsWinkable)
        {
            return FieldBusStatus.ModuleDoesNotSupportCommand;
        }

        //First send an auth request to get the seed.
        var authChallengeRequest = new AuthChallengeRequest(PcMacAddress, ModuleMacAddress());

        var wink = new ShicpWink(new byte[4], PcMacAddress, ModuleMacAddress(), Password);

        var hicpMessage = TorrelioHelper.SendAndReceiveWithAuth(NetworkCardAddress, authChallengeRequest, wink, true);

        switch (hicpMessage)
        {
            case ShicpWinkResponse winkResponse:
                return ConvertShicpErrorCodeToStatus(winkResponse.ErrorCode);
            case AuthChallengeResponse:
                return FieldBusStatus.PasswordRequired;
            default:
                return FieldBusStatus.NoResponseFromModule;
        }
    }
}
