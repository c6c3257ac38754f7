using System.Net;
using FieldBus;
using Xunit;

namespace BelsaBex.Tests.FieldBus
{
    public class IpAddressHelperTests
    {
        [Fact]
        public void ModuleSettingsAreCheckedAgainstTheNetworkCard()
        {
            var card = IPAddress.Parse("192.168.1.10");
            var mask = IPAddress.Parse("255.255.255.0");
            // Check parses the texts and uses the /24 mask unless another mask is passed.
            IpAddressValidationEnum Check(string module, string gateway, IPAddress subnet = null) =>
                IpAddressHelper.ValidateIpSettings(card, IPAddress.Parse(module), IPAddress.Parse(gateway), subnet ?? mask);

            Assert.Equal(IpAddressValidationEnum.Valid, Check("192.168.1.20", "192.168.1.1"));
            Assert.Equal(IpAddressValidationEnum.Valid, Check("192.168.1.20", "0.0.0.0"));
            Assert.Equal(IpAddressValidationEnum.WrongSubnet, Check("192.168.2.20", "0.0.0.0"));
            Assert.Equal(IpAddressValidationEnum.WrongSubnet, Check("192.168.1.20", "192.168.2.1"));
            Assert.Equal(IpAddressValidationEnum.ModuleAndNetworkCardIpMatch, Check("192.168.1.10", "0.0.0.0"));
            Assert.Equal(IpAddressValidationEnum.InvalidIpAddress, Check("192.168.1.255", "0.0.0.0"));
            Assert.Equal(IpAddressValidationEnum.InvalidIpAddress, Check("0.0.0.0", "0.0.0.0"));
            Assert.Equal(IpAddressValidationEnum.InvalidSubnetMask, Check("192.168.1.20", "0.0.0.0", IPAddress.Parse("255.0.255.0")));
        }

        [Fact]
        public void AddressTextMasksAndReservedAddresses()
        {
            // Text with only two parts is refused, while full dotted text parses and is returned
            // through the out value.
            Assert.Equal(IpAddressValidationEnum.InvalidIpAddress, IpAddressHelper.ParseIpAddress("10.1", out _));
            Assert.Equal(IpAddressValidationEnum.Valid, IpAddressHelper.ParseIpAddress("10.0.0.1", out var address));
            Assert.Equal(IPAddress.Parse("10.0.0.1"), address);

            Assert.Equal("/24", IpAddressHelper.ConvertSubnetMaskToBitMask("255.255.255.0"));
            Assert.Equal(string.Empty, IpAddressHelper.ConvertSubnetMaskToBitMask("255.255.0.255"));
            Assert.Equal(254u, IpAddressHelper.MaxNumberOfUsableHostsOnSubnet("255.255.255.0"));
            Assert.Equal(0u, IpAddressHelper.MaxNumberOfUsableHostsOnSubnet("255.255.255.255"));

            Assert.Equal(ReservedStatus.Ok, IpAddressHelper.GetAddressReservedStatus(IPAddress.Parse("192.168.1.5")));
            Assert.Equal(ReservedStatus.IsNetwork, IpAddressHelper.GetAddressReservedStatus(IPAddress.Parse("0.168.1.5")));
            Assert.Equal(ReservedStatus.BroadCast, IpAddressHelper.GetAddressReservedStatus(IPAddress.Parse("192.168.1.255")));
            Assert.Equal(ReservedStatus.Reserved, IpAddressHelper.GetAddressReservedStatus(IPAddress.Parse("192.168.1.0")));
        }
    }
}
