/*
 * Runs the fieldbus library against a simulated module on the test LAN from ModuleLan. Scanning
 * finds the module, its identity and network settings are read, edited settings are applied with
 * one reboot, and the assembly and parameter objects are read and written. Each test creates and
 * disposes its own LAN, and the ModuleLan collection keeps these tests from running in parallel.
 */
using System.Linq;
using System.Threading.Tasks;
using FieldBus;
using FieldBus.EIP;
using FieldBus.EIP.Enums;
using FieldBus.Modules;
using FieldBusModule;
using Xunit;

namespace BelsaBex.Tests.FieldBus
{
    [Collection(nameof(ModuleLan))]
    public class EthernetIpModuleTests
    {
        [Fact]
        public async Task ModuleIsDiscoveredReadAndReconfiguredWithReboot()
        {
            using var lan = new ModuleLan(new ModuleSettings { HostName = "press-1" });

            // Scanning with both flags gives two entries for the one module, an HICP one and an
            // EtherNet/IP one, which OfType tells apart.
            var found = await lan.ScanAsync(ModuleTypes.Hicp | ModuleTypes.EthernetIp);
            var module = found.OfType<EthernetIPModule>().Single();
            // IpConfigViewModel pairs the two entries of one module by their MAC text.
            Assert.Equal(found.OfType<HICPModule>().Single().MacAddress, module.MacAddress);
            Assert.Equal(lan.StandIn.Settings.IpAddress.ToString(), module.IpAddress);
            Assert.Equal(EipDeviceTypeEnum.CommunicationsAdapter, module.DeviceType);
            Assert.Equal(0x5A, module.VendorId);
            Assert.Equal(new System.Version(2, 3), module.Revision);
            Assert.Equal(0x00A1B2C3u, module.SerialNumber);
            Assert.Equal("Fieldbus module", module.FieldBusModuleType);
            Assert.Equal("press-1", module.HostName);
            Assert.Equal("255.255.255.0", module.SubnetMask);
            Assert.False(module.IsDhcpEnabled);
            Assert.True(module.IsReachable);
            Assert.Equal("Module maker", module.ModbusVendorName);

            // ApplyAsync clones the module, runs the edit on the original and reconfigures from
            // the clone to the edited module; the simulator counts one reboot for this.
            Assert.Equal(FieldBusStatus.Success, await ModuleLan.ApplyAsync(module, m =>
            {
                m.HostName = "press-2";
                m.Gateway = lan.Host(1);
                m.DomainName = "plant";
                m.IsDhcpEnabled = true;
            }));
            Assert.Equal(1, lan.StandIn.Settings.RebootCount);

            // A fresh scan, rather than the edited object, proves that the settings were stored in
            // the module.
            var rescanned = (await lan.ScanAsync(ModuleTypes.EthernetIp)).OfType<EthernetIPModule>().Single();
            Assert.Equal("press-2", rescanned.HostName);
            Assert.Equal(lan.Host(1), rescanned.Gateway);
            Assert.Equal("plant", rescanned.DomainName);
            Assert.True(rescanned.IsDhcpEnabled);

            // A new address is checked against the card's subnet and written through the current one.
            Assert.Equal(FieldBusStatus.ModuleAndNetworkCardDifferentSubnet, await ModuleLan.ApplyAsync((EthernetIPModule)rescanned.Clone(), m => m.IpAddress = "192.0.2.9"));
            // A mistyped mask is refused with a status, not an exception.
            Assert.Equal(FieldBusStatus.InvalidSubnetMask, await ModuleLan.ApplyAsync((EthernetIPModule)rescanned.Clone(), m => m.SubnetMask = "255.255.256.0"));
            // A host on the card's own /24 passes the subnet check, and the simulator's address
            // moves to it.
            Assert.Equal(FieldBusStatus.Success, await ModuleLan.ApplyAsync(rescanned, m => m.IpAddress = lan.Host(20)));
            Assert.Equal(lan.Host(20), lan.StandIn.Settings.IpAddress.ToString());
        }

        [Fact]
        public async Task AssemblyAndParameterAttributesAreReadAndWritten()
        {
            using var lan = new ModuleLan(new ModuleSettings());
            var module = (EthernetIPModule)(await lan.ScanAsync(ModuleTypes.EthernetIp)).Single();

            // Class 0x04 reports 150 as its highest instance and class 0x0F reports 1. Each result
            // is cast to its class's own attribute type.
            Assert.Equal(150, ((EipHelper_Class0x04.CIP_ClassAttributes)module.GetClassAttributes_0x04()).Attr02_MaxInstance);
            Assert.Equal(1, ((EipHelper_Class0x0F.CIP_ClassAttributes)module.GetClassAttributes_0x0F()).Attr02_MaxInstance);

            var parameter = (EipHelper_Class0x0F.CIP_InstanceAttributes)module.GetInstanceAttributes_0x0F(1);
            // The strings come back with their quotes kept, so the expected text includes them.
            Assert.Equal("\"Speed\"", parameter.Attr07_ParameterNameString);
            Assert.Equal("\"rpm\"", parameter.Attr08_UnitsString);
            Assert.Equal((ushort)750, parameter.Attr01_ParameterValue);
            Assert.Equal((ushort)1500, parameter.Attr11_MaxValue);

            // Writing six bytes to attribute 3 of assembly instance 100 also sets the size
            // attribute 4 to 6.
            module.SetInstanceAttribute_0x04(100, 3, new byte[] { 9, 8, 7, 6, 5, 4 });
            var assembly = (EipHelper_Class0x04.CIP_InstanceAttributes)module.GetInstanceAttributes_0x04(100);
            Assert.Equal(new byte[] { 9, 8, 7, 6, 5, 4 }, assembly.Attr03_Data);
            Assert.Equal(6, assembly.Attr04_DataSize);
        }
    }
}
