using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Option.Generation_3;
using DriveSimulator;
using Xunit;

namespace BelsaBex.Tests.Communications;

/// <summary>The Gen3 Ethernet module in the stand-in drive's option slot: firmware and web pages programmed.</summary>
[Collection(nameof(DeviceLines))]
public class EthernetOptionTests
{
    [Fact]
    public void Gen3ModuleFirmwareAndWebPagesAreProgrammed()
    {
        var standIn = new StandIn();
        var folder = Directory.CreateTempSubdirectory().FullName;
        var option = new GenericEthernetOption(new CommsConnection(new ConnectionSettings { Address = new ConnectionAddress(standIn.Gen3Line.PortName, ConnectionType.Serial) }));
        var module = DeviceAddress.AddressDriveSlot(2, 1);
        option.StartComms();
        try
        {
            File.WriteAllText(Path.Combine(folder, "module.enetfw"), "SIM-ENET 1.20\n" + new string('f', 600));
            File.WriteAllText(Path.Combine(folder, "module.enetres"), "SIM-WEB 1.05\n" + new string('w', 300));
            option.UpdateFirmware(module, Path.Combine(folder, "module.enetfw"), null, default).Wait();
            option.UpdateWebserver(module, Path.Combine(folder, "module.enetres"), null, default).Wait();
            Assert.Equal(("1.20", "1.05"), (standIn.Gen3.EthernetVersion, standIn.Gen3.WebserverVersion));
        }
        finally
        {
            option.DisconnectComms();
            standIn.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
