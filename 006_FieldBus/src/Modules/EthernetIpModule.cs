/*
 * Represents a module found over EtherNet/IP. The internal constructor copies the identity reply
 * into the Module properties, and also any TCP-settings, configuration-control and Modbus replies
 * it is given; IsReachable is true only when both TCP settings and configuration were supplied.
 * Attribute access for classes 0x04 and 0x0F goes to dedicated helper objects, which receive this
 * module and return an untyped result. ReconfigureModule checks the new settings, sends all
 * changes in one TCP batch to the module's current address, and reboots it once the TCP-settings
 * write succeeds. ScanAsync hands discovery to a fresh EipHelper.
 */
using System.Collections.Generic;
using System.Net;
using FieldBus.EIP;
using System;
using System.Threading;
using System.Threading.Tasks;
using FieldBus.EIP.Enums;


namespace FieldBus.Modules
{
    public class EthernetIPModule : Module
    {
        #region Private

        /// <summary>
        /// Each module owns its helpers. The general one sends the TCP batches in ReconfigureModule
        /// and Reboot; the other two serve the class 0x04 and 0x0F attribute methods.
        /// </summary>
        private readonly EipHelper _eipHelper = new EipHelper();
        private readonly EipHelper_Class0x04 _eipHelper_Class0x04 = new EipHelper_Class0x04();
        private readonly EipHelper_Class0x0F _eipHelper_Class0x0F = new EipHelper_Class0x0F();

        /// <summary>
        /// Returns an object because the Ethernet / IP specification does not specify the return type 
        /// could be string, uint, ushort??
        /// </summary>
        public object GetClassAttributes_0x04()
        {
            object result = null;
            // The helper receives this module and assigns result through its out parameter, and
            // that value is returned unchanged; the four sibling methods follow the same pattern.
            _eipHelper_Class0x04.GetClassAttributes(this, out result);
            return result;
        }

        /// <summary>
        /// Returns an object because the Ethernet / IP specification does not specify the return type 
        /// could be string, uint, ushort??
        /// </summary>
        public object GetInstanceAttributes_0x04(ushort Index)
        {
            object result = null;
            _eipHelper_Class0x04.GetInstanceAttributes(this, Index, out result);
            return result;
        }

        /// <summary>
        /// Returns an object because the Ethernet / IP specification does not specify the return type 
        /// could be string, uint, ushort??
        /// </summary>
        public object SetInstanceAttribute_0x04(ushort Index, ushort Attribute, byte[] Data)
        {
            object result = null;
            // Data goes to the helper as given, for the chosen instance and attribute, and
            // whatever the helper reports back is returned.
            _eipHelper_Class0x04.SetInstanceAttribute(this, Index, Attribute, Data, out result);
            return result;
        }

        /// <summary>
        /// Returns an object because the Ethernet / IP specification does not specify the return type 
        /// could be string, uint, ushort??
        /// </summary>
        public object GetClassAttributes_0x0F()
        {
            object result = null;
            _eipHelper_Class0x0F.GetClassAttributes(this, out result);
            return result;
        }

        /// <summary>
        /// Returns an object because the Ethernet / IP specification does not specify the return type 
        /// could be string, uint, ushort??
        /// </summary>
        public object GetInstanceAttributes_0x0F(ushort Index)
        {
            object result = null;
            _eipHelper_Class0x0F.GetInstanceAttributes(this, Index, out result);
            return result;
        }

        #endregion

        internal EthernetIPModule(ListIdentityResponse identityResponse, string hostName = "",
            GetTcpSettingsResponse tcpSettings = null, string macAddress = "",
            GetConfigurationControlResponse config = null, GetModbusInfoResponse modbusResponse = null)
        {
            SocketAddress = identityResponse.SocketAddress;
            IpAddress = identityResponse.Ip.ToString();
            VendorId = identityResponse.VendorId;
            DeviceTypeInt = identityResponse.DeviceType;
            // Only device types defined in EipDeviceTypeEnum are mapped. Any other code becomes
            // Unknown, while the raw number stays in DeviceTypeInt.
            DeviceType = (Enum.IsDefined(typeof(EipDeviceTypeEnum), DeviceTypeInt))
                ? (EipDeviceTypeEnum) DeviceTypeInt
                : EipDeviceTypeEnum.Unknown;
            ProductCode = identityResponse.ProductCode;
            Revision = identityResponse.Revision;
            SerialNumber = identityResponse.SerialNumber;
            Status = identityResponse.Status;
            State = identityResponse.State;
            FieldBusModuleType = identityResponse.ProductName;
            HostName = hostName;
            // Host names may be up to 64 characters here, against 19 for HICP modules.
            MaxHostNameLength = 64;
            if (tcpSettings != null)
            {
                SetTcpSetting(tcpSettings);
                // The MAC address is copied only together with TCP settings; without them
                // MacAddress keeps its default.
                MacAddress = macAddress;
            }

            if (config != null)
            {
                SetConfig(config);
            }

            if (modbusResponse != null)
            {
                SetModbusDevice(modbusResponse);
            }

            // Reachable means both the TCP-settings and configuration-control replies were
            // supplied. The && skips the blocking ping and HTTP request in CheckWebPageAvailable
            // when the module is not reachable.
            IsReachable = (tcpSettings != null && config != null);
            // Wink is not offered for this protocol, unlike HICPModule, which sets IsWinkable to
            // true.
            IsWinkable = false;
            IsWebPageAvailable = IsReachable && CheckWebPageAvailable();
        }

        internal void SetTcpSetting(GetTcpSettingsResponse tcpSettings)
        {
            // Addresses are stored in text form, the same strings that ReconfigureModule later
            // parses back.
            SubnetMask = tcpSettings.SubnetMask.ToString();
            Gateway = tcpSettings.Gateway.ToString();
            Dns1 = tcpSettings.Dns1.ToString();
            Dns2 = tcpSettings.Dns2.ToString();
            DomainName = tcpSettings.DomainName;
        }

        internal void SetConfig(GetConfigurationControlResponse config)
        {
            // Any configuration method other than Dhcp, such as StaticIp, leaves IsDhcpEnabled
            // false.
            IsDhcpEnabled = config.ConfigurationMethod == ConfigurationMethodEnum.Dhcp;
            IsDnsEnabled = config.IsDnsEnabled;
        }

        internal void SetModbusDevice(GetModbusInfoResponse modbusResponse)
        {
            ModbusVendorName = modbusResponse.VendorName;
            ModbusProductCode = modbusResponse.ProductCode;
            ModbusVersion = modbusResponse.Version;
            ModbusVendorUrl = modbusResponse.VendorUrl;
            ModbusProductName = modbusResponse.ProductName;
            ModbusModelName = modbusResponse.ModelName;
            ModbusUserAppName = modbusResponse.UserAppName;
        }

        internal void SetIsReachableTrue()
        {
            // Marks the module reachable after construction. The web-page check is repeated, and
            // it now always runs because IsReachable is true.
            IsReachable = true;
            IsWebPageAvailable = IsReachable && CheckWebPageAvailable();
        }


        #region Public Properties

        public EIP.SocketAddress SocketAddress { get; }

        public bool IsDnsEnabled { get; set; }

        public string DomainName { get; set; }

        public int VendorId { get; }

        public int DeviceTypeInt { get; }

        public EipDeviceTypeEnum DeviceType { get; }

        public int ProductCode { get; }

        public Version Revision { get; }

        public uint SerialNumber { get; }

        public ushort Status { get; }

        public byte State { get; }

        public string ModbusVendorName { get; private set; }

        public string ModbusProductCode { get; private set; }

        public string ModbusVersion { get; private set; }

        public string ModbusVendorUrl { get; private set; }

        public string ModbusProductName { get; private set; }

        public string ModbusModelName { get; private set; }

        public string ModbusUserAppName { get; private set; }

        public bool IsReachable { get; private set; }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Delegates discovery to a new EipHelper; nicIP may be null, which is what the
        /// single-argument overload passes.
        /// </summary>
        internal static async Task<FieldBusStatus> ScanAsync(string nicId, IPAddress nicIP)
        {
            var sm = new EipHelper();
            return await sm.ScanAsync(nicId, nicIP);
        }

        internal static async Task<FieldBusStatus> ScanAsync(string nicId)
        {
            return await (ScanAsync(nicId, null));
        }

        #endregion

        public override FieldBusStatus ReconfigureModule(Module newModuleDetails)
        {
            //
            // configuration from object newModuleDetails to hardware module.
            // Fields derived and NOT writable will be ignored from "current" values.
            //
            if (newModuleDetails is not EthernetIPModule newEthernetIpModule)
            {
                return FieldBusStatus.IncorrectModuleTypeForProtocol;
            }

            // IP ADDRESS of module
            if (IpAddressHelper.ParseIpAddress(IpAddress, out var moduleIpAddress) != IpAddressValidationEnum.Valid)
            {
                // The write target is this module's current address, not the new one. An
                // unparseable current address aborts before anything is sent.
                return FieldBusStatus.InvalidIpAddress;
            }

            // Changes are collected first and sent in a single batch. Every check below returns
            // before any message goes out, so a failed check writes nothing.
            List<EthernetMessage> messageList = new List<EthernetMessage>();
            // HOST
            if (HostName != newModuleDetails.HostName)
            {
                // A host-name message is added only when the name differs.
                messageList.Add(new SetHostName(0, SetHostName.GetDataBytesFromHostName(newModuleDetails.HostName)));
            }

            // IS-DHCP-ENABLED
            if (newModuleDetails.IsDhcpEnabled.HasValue && IsDhcpEnabled != newModuleDetails.IsDhcpEnabled)
            {
                // The DHCP message is added only when the new value is set and differs. It also
                // carries the new module's IsDnsEnabled flag.
                messageList.Add(new SetConfigurationControl(0,
                    SetConfigurationControl.GetDataBytesFromConfiguration(
                        newModuleDetails.IsDhcpEnabled == true
                            ? ConfigurationMethodEnum.Dhcp
                            : ConfigurationMethodEnum.StaticIp,
                        newEthernetIpModule.IsDnsEnabled)));
            }


            // SUBNET-MASK
            if (!IPAddress.TryParse(newEthernetIpModule.SubnetMask, out var subnetMask))
            {
                return FieldBusStatus.InvalidSubnetMask;
            }

            // GATEWAY
            if (!IPAddress.TryParse(newEthernetIpModule.Gateway, out var gatewayIpAddress))
            {
                return FieldBusStatus.InvalidIpAddress;
            }

            //IP - four cases, for the new address; the TCP target below stays the current one
            if (!IPAddress.TryParse(newEthernetIpModule.IpAddress, out var newIpAddress))
            {
                return FieldBusStatus.InvalidIpAddress;
            }
            // The mask, gateway and new address are parsed with plain IPAddress.TryParse, without
            // the three-dot rule. They are then checked together against the new module's
            // NetworkCardAddress.
            var ipValidation = IpAddressHelper.ValidateIpSettings(
                newEthernetIpModule.NetworkCardAddress, newIpAddress, gatewayIpAddress, subnetMask);
            if (ipValidation != IpAddressValidationEnum.Valid)
            {
                // Each validation failure maps to the matching FieldBusStatus; an unexpected value
                // gives Unknown.
                switch (ipValidation)
                {
                    case IpAddressValidationEnum.Valid:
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
                        return FieldBusStatus.Unknown;
                }
            }

            // The TCP-settings message is always last, so the batch holds one to three messages
            // and the final reply belongs to it. Example: a changed host name with unchanged DHCP
            // sends two messages and expects two replies.
            messageList.Add(new SetTcpSettings(0, SetTcpSettings.CreateDataBytes(newEthernetIpModule)));
            // Perform all the Write actions
            var eipResponse = _eipHelper.SendDataTcp(moduleIpAddress, messageList.ToArray());
            // A reply count that differs from the message count is treated as no response.
            if (eipResponse.Length != messageList.Count)
            {
                return FieldBusStatus.NoResponseFromModule;
            }

            //check last response -- result of "SET_TCPIP_SETTINGS"
            var tcpResponse = new SetTcpSettingsResponse(eipResponse[eipResponse.Length - 1]);
            // Only the final TCP-settings reply is examined; the host-name and DHCP replies are
            // not checked.
            if (tcpResponse.ActionStatus == ActionStatusEnum.Success)
            {
                // The reboot runs on success, and its own outcome does not change the Success
                // result.
                Reboot();
                return FieldBusStatus.Success;
            }

            return FieldBusStatus.WriteFailed;
        }

        /// <summary>
        /// Reboot targets the address in IpAddress, which ReconfigureModule does not update, so it
        /// goes to the same address as the write batch.
        /// </summary>
        private void Reboot()
        {
            //IP ADDRESS of module
            if (IpAddressHelper.ParseIpAddress(IpAddress, out var moduleIpAddress) != IpAddressValidationEnum.Valid)
            {
                return;
            }

            var rebootReplies = _eipHelper.SendDataTcp(moduleIpAddress, new Reboot(0, 0));
            // Exactly one reply is expected. With any other count, or a failed status, the method
            // returns without reporting it.
            if (rebootReplies.Length != 1)
            {
                return;
            }

            try
            {
                var reboot = new RebootResponse(rebootReplies[0]);
                if (reboot.ActionStatus != ActionStatusEnum.Success)
                {
                    return;
                }
                // After a successful reboot reply, the calling thread is blocked for three seconds
                // before returning.
                Thread.Sleep(3000);
            }
            catch
            {
                // A reply that cannot be parsed is only logged; the caller is not informed.
                LoggingManager.LogError("Could not parse reboot response");
            }
        }
    }
}
