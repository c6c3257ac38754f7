using BelsaBex.Communications;
using Xunit;

namespace BelsaBex.Tests.Communications;

/// <summary>The Ethernet option on loopback: discovery, and both drives through one session.</summary>
[Collection("Drive stand-in")]
public class EthernetTests(DriveStandInFixture fixture)
{
    [Fact]
    public async Task ModuleIsDiscovered()
    {
        var found = await new CommsDeviceDiscoverer().SearchForEthernetDevices(DriveStandInFixture.ClientIp, CancellationToken.None, DriveStandInFixture.ModuleIp);

        Assert.Equal(fixture.StandIn.Ethernet!.SerialNumber, Assert.Single(found).ModuleSerialNumber);
    }

    [Fact]
    public void LinkOpensCarriesBothDrivesAndCloses()
    {
        var connection = new CommsConnection(new ConnectionSettings { Address = new ConnectionAddress(DriveStandInFixture.ClientIp, DriveStandInFixture.ModuleIp) });
        connection.Start().Wait();
        Assert.True(fixture.StandIn.Ethernet!.SessionOpen);

        fixture.StandIn.Gen3.Parameters[(1, 9, 0)].Value = 99;
        // The Gen3 drive answers at address 2 and the Gen2 drive at address 1.
        Assert.Equal(99, (int)new OptidriveManager(connection).ReadSingleParameter(DeviceAddress.AddressDrive(2), 1, 9));
        // Index 8 of the Gen2 set is what a read of parameter 1, 9 returns.
        fixture.StandIn.Gen2.Set[8] = 98;
        Assert.Equal(98, new LegacyOptidriveManager(connection).ReadSingleParameter(DeviceAddress.AddressDrive(1), 1, 9).CurrentValue);
        // A reply split over two TCP segments is read whole, and the next reply is its own.
        fixture.StandIn.Ethernet.SplitReplies = true;
        // The finally restores whole replies so later tests sharing the fixture are not left with
        // split replies after a failed assert.
        try
        {
            Assert.Equal(99, (int)new OptidriveManager(connection).ReadSingleParameter(DeviceAddress.AddressDrive(2), 1, 9));
            Assert.Equal(98, new LegacyOptidriveManager(connection).ReadSingleParameter(DeviceAddress.AddressDrive(1), 1, 9).CurrentValue);
        }
        finally
        {
            fixture.StandIn.Ethernet.SplitReplies = false;
        }

        connection.Stop(false).Wait();
        Assert.False(fixture.StandIn.Ethernet.SessionOpen);
    }
}
