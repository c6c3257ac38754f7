using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using DriveSimulator;
using Nito.AsyncEx;
using Xunit;

namespace BelsaBex.Tests.Ots.Online;

/// <summary>Drives found, taken online and offline, their parameters to and from the stand-in.</summary>
[Collection("Online drives")]
public class OnlineDriveTests(OnlineDriveFixture fixture)
{
    [Fact]
    public async Task DrivesAreDiscoveredOnSerialAddressesAndBehindTheEthernetOption()
    {
        var found = new List<IDrive>();
        fixture.Discovery.DriveDiscovered += Found;
        try
        {
            // Two slave addresses are scanned on each serial line. The fixture's Gen2 drive
            // answers at 1 and its Gen3 drive at 2.
            await fixture.Discovery.DiscoverDrivesAsync(CancellationToken.None, [fixture.Gen2Address, fixture.Gen3Address], 2);
            var module = await fixture.Discovery.GetEthernetDeviceInfoAsync(CancellationToken.None, OnlineDriveFixture.ClientIp, OnlineDriveFixture.ModuleIp);
            Assert.Equal(fixture.StandIn.Ethernet!.IpAddress, module.ModuleIp.ToString());
            // The Ethernet module's address is scanned the same way and yields drives at slaves 1
            // and 2, which are added after the two serial finds.
            await fixture.Discovery.DiscoverDrivesAsync(CancellationToken.None, [module.ConnectionAddress!.Value], 2);
        }
        finally
        {
            fixture.Discovery.DriveDiscovered -= Found;
        }

        // Only the first two finds are the serial drives, in port order. Each carries its port,
        // its slave id, and generation 2 or 3.
        Assert.Equal([(fixture.Gen2Address, 1, 2), (fixture.Gen3Address, 2, 3)], found.Take(2).Select(d => (d.ConnectionAddress!.Value, (int)d.DeviceAddress.SlaveId, d.Generation)));
        Assert.Equal([1, 2], found.Skip(2).Select(d => (int)d.DeviceAddress.SlaveId));
        // Discovery leaves every drive it finds offline.
        Assert.All(found, d => Assert.Equal(OnlineMode.Offline, d.OnlineMode));
        Assert.Equal(fixture.StandIn.Gen2.Name, found[0].Name);
        void Found(object? sender, DriveDiscoveredEventArgs e) => found.Add(e.Drive);
    }

    /// <summary>Read offline as quick connect reads the drives it found, then edited online as in the parameter editor.</summary>
    [Fact]
    public async Task Gen2DriveIsReadOfflineAndTakesTheValuesEditedOnline()
    {
        var modes = new List<OnlineMode>();
        var drive = (DriveBase)await fixture.Discovery.GetDriveAsync(CancellationToken.None, fixture.Gen2Address, 1);
        drive.OnlineModeChanged += (_, e) => modes.Add(e.Status);
        // Index 1 of the Gen2 set values is MinSpeed, read here while the drive is still offline.
        fixture.StandIn.Gen2.Set[1] = 21;
        await drive.ReadParametersFromDrive();
        var minSpeed = drive.ParameterManager.GetParameter("MinSpeed");
        Assert.Equal(21, minSpeed.ValueRaw.AsInt);

        await drive.GoOnLine();
        var refused = new TaskCompletionSource<ParameterWriteFailedEventArgs>();
        drive.OnParameterWriteFailed += (_, e) => refused.TrySetResult(e);
        minSpeed.DisplayValue = "4.4";
        drive.ParameterManager.GetParameter("MotorSpeed").DisplayValue = "1500";   // more than the drive takes
        var failed = await refused.Task.WaitAsync(TimeSpan.FromSeconds(30));
        await drive.GoOffLine();

        Assert.Equal((44, "P1-10"), (fixture.StandIn.Gen2.Set[1], failed.Parameter.ParameterId));
        // The refused MotorSpeed write does not leave MinSpeed marked as still needing a write.
        Assert.False(minSpeed.WriteRequired);
        Assert.Equal([OnlineMode.Connecting, OnlineMode.Online, OnlineMode.Offline], modes);
    }

    /// <summary>Edited online twice in quick succession: the drive ends with the last value.</summary>
    [Fact]
    public async Task Gen3DriveTakesTheParametersThatNeedWriting()
    {
        var drive = await fixture.OnlineAsync(fixture.Gen3Address, 2);
        fixture.StandIn.Gen3.Parameters[(1, 3, 0)].Value = 44;
        await drive.ReadParametersFromDrive();
        var accel = (BelsaBex.Ots.Parameters.Parameter)drive.ParameterManager.GetParameter("AccelTime");
        Assert.Equal(44, accel.ValueRaw.AsInt);

        Assert.True(accel.TrySetRaw(55));
        Assert.True(accel.TrySetRaw(56));
        await drive.WriteParametersWhichRequireIt();
        await drive.GoOffLine();

        Assert.Equal(56, fixture.StandIn.Gen3.Parameters[(1, 3, 0)].Value);
        Assert.False(accel.WriteRequired);
    }

    /// <summary>As the cloning view runs it: both drives as found on their serial ports, offline.</summary>
    [Fact]
    public async Task DriveIsClonedToTheDriveOnASerialPortWithItsNameAndPlcProgram()
    {
        using var other = new StandIn();
        var port = new ConnectionAddress(other.Gen2Line.PortName, ConnectionType.Serial);
        var source = await fixture.Discovery.GetDriveAsync(CancellationToken.None, fixture.Gen2Address, 1);
        var target = await fixture.Discovery.GetDriveAsync(CancellationToken.None, port, 1);
        fixture.StandIn.Gen2.Set[50] = 66;   // P2-01
        fixture.StandIn.Gen2.Plc[5] = 0x77;

        // The target is only pinged, while the source has its parameters and PLC program read
        // before cloning.
        await target.PingAsync();
        await source.ReadParametersFromDrive();
        Assert.True(source.HasPlcProgram);
        await source.ReadPlcFromDrive(null!, CancellationToken.None);
        target.Name = "Cloned";
        Assert.Equal(DriveCloneStatus.Ok, await target.CloneAsync(null!, source));
        Assert.Equal((66, "Cloned"), (other.Gen2.Set[50], other.Gen2.Name));
        Assert.Equal(fixture.StandIn.Gen2.Plc, other.Gen2.Plc);

        other.Gen2Line.Dispose();
        Assert.Equal(DriveCloneStatus.TransferFailed, await target.CloneAsync(null!, source));
    }

    [Fact]
    public async Task DriveControlStartsSetsSpeedWithinLimitsStopsAndResets()
    {
        var drive = await fixture.OnlineAsync(fixture.Gen2Address, 1);
        await drive.ReadParametersFromDrive();
        var control = drive.DriveControl;
        var tripped = new TaskCompletionSource();
        drive.TripChanged += (_, _) => { if (drive.CurrentTrip?.Code == 3) tripped.TrySetResult(); };

        await control.SetSpeedRefAsync(100000);
        await control.StartDriveAsync();
        Assert.Equal((true, (int)control.MaxSpeed), (fixture.StandIn.Gen2.Running, fixture.StandIn.Gen2.SpeedReference));
        await control.StopDriveAsync();
        Assert.False(fixture.StandIn.Gen2.Running);

        fixture.StandIn.Gen2.TripCode = 3;
        await tripped.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("Over current", drive.CurrentTrip.ShortDescription[0].Value);
        await control.ResetDriveAsync();
        await drive.GoOffLine();

        Assert.Equal(0, fixture.StandIn.Gen2.TripCode);
    }

    /// <summary>Run in a context of its own, as on the program's UI thread, which the monitor's values come back to.</summary>
    [Fact]
    public void DashboardValuesFollowTheDriveWhileMonitored() => AsyncContext.Run(async () =>
    {
        var drive = await fixture.OnlineAsync(fixture.Gen2Address, 1);
        // The first monitor value is the output frequency, as the caption checked at the end
        // confirms.
        var frequency = drive.DriveControl.MonitorValuesCollection.First();
        var followed = new TaskCompletionSource();
        frequency.PropertyChanged += (_, _) => { if (frequency.Value == "-10.0") followed.TrySetResult(); };

        drive.DriveControl.StartMonitoring(CancellationToken.None);
        // Shown with one decimal place, -100 reads as "-10.0", the value the handler waits for.
        fixture.StandIn.Gen2.ReadOnly[1] = 0xFF9C;   // P0-01, output frequency, signed: -100
        await followed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        drive.DriveControl.StopMonitoring();
        await drive.GoOffLine();
        // The value is zeroed again so later tests on the shared Gen2 drive read no frequency.
        fixture.StandIn.Gen2.ReadOnly[1] = 0;

        Assert.Equal("Output frequency", frequency.Caption);
    });

    [Fact]
    public async Task DriveThatStopsAnsweringIsReconnectedThenTakenOffline()
    {
        var lost = new StandIn();
        var drive = await fixture.OnlineAsync(new ConnectionAddress(lost.Gen2Line.PortName, ConnectionType.Serial), 1);
        var modes = new List<OnlineMode>();
        var offline = new TaskCompletionSource();
        drive.OnlineModeChanged += (_, e) => { modes.Add(e.Status); if (e.Status == OnlineMode.Offline) offline.TrySetResult(); };

        // Corrupt checksums spoil the replies. The drive must try one reconnect and then go
        // offline within 60 seconds, giving exactly these two modes.
        lost.Gen2.CorruptChecksums = true;
        await offline.Task.WaitAsync(TimeSpan.FromSeconds(60));
        lost.Dispose();

        Assert.Equal([OnlineMode.ReConnect, OnlineMode.Offline], modes);
    }

    /// <summary>The line goes away (a cable pulled): the port is closed though its device is gone.</summary>
    [Fact]
    public async Task DriveWhoseLineGoesAwayIsTakenOffline()
    {
        using var lost = new StandIn();
        var drive = await fixture.OnlineAsync(new ConnectionAddress(lost.Gen2Line.PortName, ConnectionType.Serial), 1);
        var modes = new List<OnlineMode>();
        var offline = new TaskCompletionSource();
        drive.OnlineModeChanged += (_, e) => { modes.Add(e.Status); if (e.Status == OnlineMode.Offline) offline.TrySetResult(); };

        // Disposing only the line takes the port away from under an online drive, which then goes
        // through ReConnect to Offline just as in the checksum test.
        lost.Gen2Line.Dispose();
        await offline.Task.WaitAsync(TimeSpan.FromSeconds(60));

        Assert.Equal([OnlineMode.ReConnect, OnlineMode.Offline], modes);
    }
}
