/*
 * Represents a module found by an HICP scan through TorrelioHelper. The constructor copies the
 * scan reply's network, version, password and DHCP fields, records the network card address given
 * by the caller, and checks web availability at once. ReconfigureModule validates the new
 * addresses with HasInvalidIpSettings and builds one ModuleConfiguration message keyed by this
 * module's MAC address. It sends the message via the new object's network card address and maps
 * the reply status to FieldBusStatus. Wink sends a Wink message through the same helper.
 */
using FieldBus.Torrelio;
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using FieldBus.Torrelio.HICP;

namespace FieldBus.Modules
{
    public class HICPModule : Module
    {

        #region Private

        /// <summary>
        /// Each module has its own helper, used both for configuration writes and for Wink.
        /// </summary>
        internal readonly TorrelioHelper TorrelioHelper = new TorrelioHelper();

        internal HICPModule(ScanResponse scanData, IPAddress networkCardAddress)
        {
            NetworkCardAddress = networkCardAddress;
            IpAddress = scanData.IpAddress.ToString();
            SubnetMask = scanData.SubnetMask.ToString();
            Gateway = scanData.Gateway.ToString();
            MacAddress = scanData.MacAddress;
            ModuleVersion = scanData.ModuleVersion;
            Dns1 = scanData.Dns1.ToString();
            Dns2 = scanData.Dns2.ToString();
            HostName = scanData.HostName;
            // Host name and password each allow at most 19 characters for this protocol.
            MaxHostNameLength = 19;
            IsPasswordEnabled = scanData.IsPasswordEnabled;
            MaxPasswordLength = 19;
            IsDhcpEnabled = scanData.IsDHCPEnabled;
            FieldBusModuleType = scanData.FieldBusModuleType;
            ProtocolVersion = scanData.ProtocolVersion;
            IsWinkable = true;
            // Unlike EthernetIPModule there is no reachability gate, so every construction pings
            // and may issue an HTTP request.
            IsWebPageAvailable = CheckWebPageAvailable();
        }

        #endregion

        #region Public Properties

        public Version ProtocolVersion { get; }

        public Version ModuleVersion { get; }

        public bool IsPasswordEnabled { get; }

        /// <summary>
        /// Password, NewPassword and SetNewPassword take effect only when ReconfigureModule copies
        /// them from the new object into the configuration message.
        /// </summary>
        public string Password { get; set; }

        public int MaxPasswordLength { get; internal set; }

        public string NewPassword { get; set; }

        public bool SetNewPassword { get; set; }

        #endregion

        #region Internal

        internal static async Task<FieldBusStatus> ScanAsync(string nicId)
        {
            var sm = new TorrelioHelper();
            return await sm.ScanAsync(nicId);
        }

        #endregion


        #region Public Methods

        public override FieldBusStatus ReconfigureModule(Module newModuleDetails)
        {
            if (newModuleDetails is not HICPModule newHicpModule)
            {
                return FieldBusStatus.IncorrectModuleTypeForProtocol;
            }

            // A failed validation blocks the write unless DHCP is explicitly on. With DHCP on,
            // the message is sent even though the addresses failed validation.
            if (HasInvalidIpSettings(newHicpModule, out var ipAddress, out 
                var subnet, out var gateway, out var status) && newHicpModule.IsDhcpEnabled != true)
            {
                return status;
            }

            // Both DNS entries must parse, whatever the DHCP setting.
            if (!IPAddress.TryParse(newHicpModule.Dns1, out var dns1) ||
                !IPAddress.TryParse(newHicpModule.Dns2, out var dns2))
            {
                return FieldBusStatus.InvalidIpAddress;
            }

            // The message is addressed by this module's current MacAddress. When DHCP bypassed a
            // failed check, ipAddress, subnet or gateway may be null and go in as they are. A null
            // IsDhcpEnabled is sent as false.
            var configMsg = new ModuleConfiguration(
                MacAddress,
                ipAddress, subnet, gateway,
                dns1,
                dns2,
                newHicpModule.IsDhcpEnabled != null && newHicpModule.IsDhcpEnabled.Value!,
                newHicpModule.HostName,
                newHicpModule.Password,
                newHicpModule.NewPassword,
                newHicpModule.SetNewPassword);

            // The helper sends through the new object's NetworkCardAddress. Any reply that is not
            // a ModuleConfigurationResponse, including null, counts as no response.
            var torrelioResponse = TorrelioHelper.SendAndReceive(newHicpModule.NetworkCardAddress, configMsg, true);
            if (torrelioResponse is not ModuleConfigurationResponse response)
            {
                return FieldBusStatus.NoResponseFromModule;
            }

            // PasswordError becomes IncorrectPassword, and Invalid and ErrorMsgReceived both
            // become WriteFailed. Any other status throws an ArgumentOutOfRangeException named
            // after it.
            return response.ConfigurationStatus switch
            {
                ConfigWriteStatus.Success => FieldBusStatus.Success,
                ConfigWriteStatus.Invalid => FieldBusStatus.WriteFailed,
                ConfigWriteStatus.PasswordError => FieldBusStatus.IncorrectPassword,
                ConfigWriteStatus.ErrorMsgReceived => FieldBusStatus.WriteFailed,
                _ => throw new ArgumentOutOfRangeException(
                    string.Intern(response.ConfigurationStatus.ToString()))
            };
        }

        /// <summary>
        /// Returns true with a failure status when a check fails, and false with Success when all
        /// checks pass. Out values parsed so far are kept either way.
        /// </summary>
        private static bool HasInvalidIpSettings(HICPModule hicpModule, 
            out IPAddress ipAddress, out IPAddress subnet, out IPAddress gateway,
            out FieldBusStatus status)
        {

            // A malformed mask or gateway returns a status before the address is checked.
            ipAddress = null;
            gateway = null;
            // The mask is only parsed here; whether its bits are contiguous is checked later by
            // ValidateIpSettings.
            if (!IPAddress.TryParse(hicpModule.SubnetMask, out subnet))
            {
                status = FieldBusStatus.InvalidSubnetMask;
                return true;
            }
            if (!IPAddress.TryParse(hicpModule.Gateway, out gateway))
            {
                status = FieldBusStatus.InvalidIpAddress;
                return true;
            }

            // The address must be four-part dotted text. Each result maps to the matching
            // FieldBusStatus, and an unexpected one breaks into an attached debugger before giving
            // Unknown.
            switch (IpAddressHelper.ParseIpAddress(hicpModule.IpAddress, out ipAddress))
            {
                case IpAddressValidationEnum.Valid:
                    break;
                case IpAddressValidationEnum.InvalidIpAddress:
                    status = FieldBusStatus.InvalidIpAddress;
                    return true;
                case IpAddressValidationEnum.WrongSubnet:
                    status = FieldBusStatus.ModuleAndNetworkCardDifferentSubnet;
                    return true;
                case IpAddressValidationEnum.InvalidSubnetMask:
                    status = FieldBusStatus.InvalidSubnetMask;
                    return true;
                case IpAddressValidationEnum.ModuleAndNetworkCardIpMatch:
                    status = FieldBusStatus.ModuleAndNetworkCardSameIp;
                    return true;
                default:
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    status = FieldBusStatus.Unknown;
                    return true;
            }

            // The full check runs against the object's own NetworkCardAddress and uses the same
            // mapping as the parse step.
            var ipAddressValidation =
                IpAddressHelper.ValidateIpSettings(hicpModule.NetworkCardAddress, ipAddress, gateway, subnet);
            switch (ipAddressValidation)
            {
                case IpAddressValidationEnum.Valid:
                    break;
                case IpAddressValidationEnum.InvalidIpAddress:
                    status = FieldBusStatus.InvalidIpAddress;
                    return true;
                case IpAddressValidationEnum.WrongSubnet:
                    status = FieldBusStatus.ModuleAndNetworkCardDifferentSubnet;
                    return true;
                case IpAddressValidationEnum.InvalidSubnetMask:
                    status = FieldBusStatus.InvalidSubnetMask;
                    return true;
                case IpAddressValidationEnum.ModuleAndNetworkCardIpMatch:
                    status = FieldBusStatus.ModuleAndNetworkCardSameIp;
                    return true;
                default:
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    status = FieldBusStatus.Unknown;
                    return true;
            }

            status = FieldBusStatus.Success;
            return false;
        }

        /// <summary>
        /// The message carries this module's MacAddress and goes through its NetworkCardAddress.
        /// The reply is not examined, and Success is returned regardless.
        /// </summary>
        public virtual FieldBusStatus Wink()
        {
            TorrelioHelper.SendAndReceive(NetworkCardAddress, new Wink(MacAddress), false);
            return FieldBusStatus.Success;
        }
        #endregion
    }
}
