/*
 * Checks module discovery and set-up over a ModuleLan. A scan finds the single module built from
 * the given ModuleSettings, and its reported fields are compared with those settings. The module
 * is then winked, changes are applied through ModuleLan.ApplyAsync, and a fresh scan confirms they
 * were stored. The plain module and the secure one (Secure = true) follow the same scan, wink,
 * apply and rescan order, but the secure one needs its password before it will wink.
 */
using System.Linq;
using System.Threading.Tasks;
using FieldBus;
using FieldBus.Modules;
using FieldBusModule;
using Xunit;

namespace BelsaBex.Tests.FieldBus
{
    /// <summary>
    /// xUnit runs no two tests of one collection at the same time, so these tests never share the
    /// LAN with another test in this collection.
    /// </summary>
    [Collection(nameof(ModuleLan))]
    public class TorrelioModuleTests
    {
        [Fact]
        public async Task HicpModuleIsFoundWinkedAndReconfigured()
        {
            using var lan = new ModuleLan(new ModuleSettings { Password = "pw", HostName = "line-1" });

            // With Secure left false the scan yields exactly an HICPModule; the second test's
            // secure settings yield an SHICPModule instead.
            var module = Assert.IsType<HICPModule>((await lan.ScanAsync(ModuleTypes.Hicp)).Single());
            Assert.Equal(lan.StandIn.Settings.IpAddress.ToString(), module.IpAddress);
            Assert.Equal("02-30-11-0A-BC-01", module.MacAddress);
            Assert.Equal("line-1", module.HostName);
            Assert.True(module.IsPasswordEnabled);
            Assert.False(module.IsDhcpEnabled);
            Assert.Equal(lan.CardAddress, module.NetworkCardAddress);

            Assert.Equal(FieldBusStatus.Success, module.Wink());
            // Wink's status is checked first, and the count it raises is then polled with WaitFor
            // rather than read at once.
            ModuleLan.WaitFor(() => lan.StandIn.Settings.WinkCount == 1);

            // Password is still unset on the module object, so the change is refused. HostName
            // stays set on that object and is sent again with the later applies, which is why the
            // rescan shows it.
            Assert.Equal(FieldBusStatus.IncorrectPassword, await ModuleLan.ApplyAsync(module, m => m.HostName = "line-2"));
            // With the password now right, a gateway outside the network card's subnet is the
            // remaining error.
            Assert.Equal(FieldBusStatus.ModuleAndNetworkCardDifferentSubnet,
                await ModuleLan.ApplyAsync(module, m => { m.Password = "pw"; m.Gateway = "192.0.2.1"; }));
            // Gateway and address come from lan.Host and so lie on the card's subnet.
            // SetNewPassword with an empty NewPassword turns password protection off, as the
            // rescan's IsPasswordEnabled shows.
            Assert.Equal(FieldBusStatus.Success,
                await ModuleLan.ApplyAsync(module, m => { m.Gateway = lan.Host(1); m.IpAddress = lan.Host(20); m.SetNewPassword = true; m.NewPassword = ""; }));

            var rescanned = (HICPModule)(await lan.ScanAsync(ModuleTypes.Hicp)).Single();
            Assert.Equal(lan.Host(20), rescanned.IpAddress);
            Assert.Equal(lan.Host(1), rescanned.Gateway);
            Assert.Equal("line-2", rescanned.HostName);
            Assert.False(rescanned.IsPasswordEnabled);
        }

        [Fact]
        public async Task ShicpModuleSignsWinkAndConfigurationWithItsPassword()
        {
            using var lan = new ModuleLan(new ModuleSettings { Secure = true, Password = "secret", MaxHostNameLength = 8 });

            var module = Assert.IsType<SHICPModule>((await lan.ScanAsync(ModuleTypes.Hicp)).Single());
            Assert.True(module.IsWinkable);
            Assert.True(module.IsPasswordEnabled);
            Assert.Equal(8, module.MaxHostNameLength);
            Assert.Equal(lan.Card.GetPhysicalAddress().GetAddressBytes(), module.PcMacAddress);

            // A secure module refuses to wink until the module object carries its password. The
            // refused attempt does not count, since the count is 1 after the one success.
            Assert.Equal(FieldBusStatus.IncorrectPassword, module.Wink());
            module.Password = "secret";
            Assert.Equal(FieldBusStatus.Success, module.Wink());
            Assert.Equal(1, lan.StandIn.Settings.WinkCount);

            // "much-too-long" has 13 characters against MaxHostNameLength 8; "cell-3" below has 6
            // and is accepted.
            Assert.Equal(FieldBusStatus.HostNameTooLong, await ModuleLan.ApplyAsync(module, m => m.HostName = "much-too-long"));
            Assert.Equal(FieldBusStatus.Success,
                await ModuleLan.ApplyAsync(module, m => { m.HostName = "cell-3"; m.IpAddress = lan.Host(30); m.Dns1 = lan.Host(53); }));

            var rescanned = (SHICPModule)(await lan.ScanAsync(ModuleTypes.Hicp)).Single();
            Assert.Equal(lan.Host(30), rescanned.IpAddress);
            Assert.Equal(lan.Host(53), rescanned.Dns1);
            Assert.Equal("cell-3", rescanned.HostName);
        }
    }
}
