/*
 * Each test sends jobs to the simulated Gen2 drive at address 1 through the fixture's shared
 * manager. It checks the results in the manager's answers and in the drive's own state, _drive,
 * which tests also change directly to force trips, read-only values and bad checksums. The manager
 * and drive are shared across the collection, so values written and the running or stopped state
 * carry over into later tests. Only the first test opens a connection of its own, on the drive's
 * USB line.
 */
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Parameters;
using BelsaBex.Communications.Scope;
using Xunit;

namespace BelsaBex.Tests.Communications;

/// <summary>The Gen2 drive's jobs through LegacyOptidriveManager over the serial line.</summary>
[Collection("Drive stand-in")]
public class Gen2DriveTests(DriveStandInFixture fixture)
{
    static readonly DeviceAddress Drive = DeviceAddress.AddressDrive(1);
    readonly LegacyOptidriveManager _manager = fixture.Gen2;
    readonly DriveSimulator.Gen2Drive _drive = fixture.StandIn.Gen2;

    [Fact]
    public void SerialLinkOpensAndClosesAndPortsAreListed()
    {
        // This connection is built apart from the fixture's manager, so starting and stopping it
        // leaves the shared line alone. The ping proves the link carries a request before IsActive
        // is checked.
        var connection = new CommsConnection(new ConnectionSettings
        {
            Address = new ConnectionAddress(fixture.StandIn.Gen2UsbLine.PortName, ConnectionType.Usb)
        });
        connection.Start().Wait();
        new LegacyOptidriveManager(connection).Ping(Drive);
        Assert.True(connection.IsActive);
        connection.Stop(false).Wait();

        // AvailableSerialPorts is nullable, so it needs the null-forgiving operator; every listed
        // port must carry a non-empty connection string.
        Assert.All(CommsConnection.AvailableSerialPorts!, p => Assert.False(string.IsNullOrEmpty(p.ConnectionString)));
    }

    [Fact]
    public void DiscoverIdentifiesTheDrive()
    {
        var info = _manager.DiscoverDrive(Drive);

        Assert.Equal(OptiDriveType.P2, info.DriveType);
        Assert.Equal(0x1000, info.IdCode);
        Assert.Equal("12345678258", info.SerialNumber);
        Assert.Equal(_drive.Name, info.DriveName);
        Assert.Equal(3.12m, info.IoFirmwareVersion);
        Assert.Equal(info.SerialNumber, _manager.ReadDriveSerialNumber(Drive));
    }

    [Fact]
    public void ParametersAreWrittenAndReadSinglyAndAsASet()
    {
        _manager.WriteSingleParameter(Drive, 1, 2, 0, 77);
        Assert.Equal(77, _manager.ReadSingleParameter(Drive, 1, 2).CurrentValue);

        // The 77 written with arguments 1, 2 appears at ParameterValues[1], so the set is indexed
        // one below the second argument.
        var set = _manager.ReadParameterSet(Drive, null);
        Assert.Equal(77, set.ParameterValues[1].ParameterValue);
        // Only entry 2 of the local set is changed before the whole set is written back. The
        // drive's Set[2] then holds 33, and the bulk read from 0 must equal the drive's first
        // eight values.
        set.ParameterValues[2] = new ParameterSetValue(33, true);
        _manager.WriteParameterSet(Drive, set, 0x1000, 0x0304, null);
        Assert.Equal(33, _drive.Set[2]);
        Assert.Equal(_drive.Set[..8], _manager.ReadParametersInBulk(Drive, 0));

        // The read-only value is placed on the drive side so the read proves it comes back at the
        // same index, 5.
        _drive.ReadOnly[5] = 4321;
        Assert.Equal(4321, _manager.ReadReadOnlyParameters(Drive, null)[5]);
    }

    [Fact]
    public void DriveIsControlledAndReportsItsStatus()
    {
        // The speed reference is set before the start, so the running drive reports 1200 as its
        // motor speed.
        _manager.SetSpeedReference(Drive, 1200);
        _manager.StartDrive(Drive);
        Assert.Equal(LegacyDriveStatus.Running, _manager.ReadDriveStatus(Drive).Status);
        Assert.Equal(1200, _manager.ReadDriveDisplayValues(Drive).MotorSpeed);
        _manager.StopDrive(Drive);
        Assert.Equal(LegacyDriveStatus.Stopped, _manager.ReadDriveStatus(Drive).Status);

        // A trip code set on the drive turns the status into Tripped with code 4 until ResetDrive
        // brings it back to Stopped.
        _drive.TripCode = 4;
        Assert.Equal((LegacyDriveStatus.Tripped, 4), (_manager.ReadDriveStatus(Drive).Status, _manager.ReadDriveStatus(Drive).TripCode));
        _manager.ResetDrive(Drive);
        Assert.Equal(LegacyDriveStatus.Stopped, _manager.ReadDriveStatus(Drive).Status);

        _manager.Wink(Drive);
        Assert.Equal(0, _drive.DisplayIndex);
        _manager.WriteDriveName(Drive, "Pump 7");
        Assert.Equal("Pump 7", _manager.ReadDriveName(Drive));

        // The save must come before the factory default so that the user default holds 44. The
        // factory default then moves the value away from 44, and UserDefaultDrive brings 44 back.
        _manager.WriteSingleParameter(Drive, 1, 4, 0, 44);
        _manager.SaveUserDefaultsInDrive(Drive);
        _manager.FactoryDefaultDrive(Drive);
        Assert.NotEqual(44, _manager.ReadSingleParameter(Drive, 1, 4).CurrentValue);
        _manager.UserDefaultDrive(Drive);
        Assert.Equal(44, _manager.ReadSingleParameter(Drive, 1, 4).CurrentValue);
    }

    [Fact]
    public void ScopeTriggersAndGivesItsChannelData()
    {
        _manager.SetSpeedReference(Drive, 800);
        _manager.StartDrive(Drive);
        Assert.Equal(800, _manager.ReadChannelValues(Drive, 1, 3, 0, 0).Channel1Data);

        // With the speed at 800 above the trigger level of 500, the test expects data right after
        // setup. Each channel holds 512 samples, with last values 800 for source 1 and 540 for
        // source 3. Channel 3 was given source 0 in the read and comes back empty.
        _manager.SetupTriggerInDrive(Drive, new ScopeSettings { ScopeCommand = 1, Channel1Index = 1, Channel2Index = 3, TriggerLevel = 500, SampleTime = 10 });
        Assert.True(_manager.IsScopeTriggerDataAvailable(Drive));
        var data = _manager.ReadScopeTriggerData(Drive, 1, 3, 0, 0, null);
        _manager.StopDrive(Drive);

        Assert.Equal(512, data.Channel1Data.Length);
        Assert.Equal(800, data.Channel1Data[^1]);
        Assert.Equal(540, data.Channel2Data[^1]);
        Assert.Empty(data.Channel3Data);
    }

    [Fact]
    public void PlcProgramIsReadErasedAndWrittenBack()
    {
        // The download count and the drive's raw bytes are kept first. After the erase zeroes
        // them, writing back the program read earlier must restore the same bytes and raise the
        // count.
        var count = _manager.ReadPlcInformation(Drive).DownloadCount;
        var program = _manager.ReadPlcProgramInDrive(Drive, null);
        var stored = _drive.Plc.ToArray();

        _manager.ErasePlcProgramInDrive(Drive);
        Assert.All(_drive.Plc, b => Assert.Equal(0, b));
        _manager.WritePlcProgramInDrive(Drive, program, null);

        Assert.Equal(stored, _drive.Plc);
        Assert.True(_manager.ReadPlcInformation(Drive).DownloadCount > count);
    }

    [Fact]
    public void ErrorsOfTheLinkAndTheDriveReachTheCaller()
    {
        // An address with no drive (9) gives NoResponseException, and a value the drive rejects
        // gives Gen2ErrorException. With checksums corrupted, a read gives ChecksumException; the
        // finally clears the flag because the drive is shared with later tests.
        Assert.Throws<NoResponseException>(() => _manager.ReadSingleParameter(DeviceAddress.AddressDrive(9), 1, 1));
        Assert.Throws<Gen2ErrorException>(() => _manager.WriteSingleParameter(Drive, 1, 2, 0, 9999));
        _drive.CorruptChecksums = true;
        try
        {
            Assert.Throws<ChecksumException>(() => _manager.ReadSingleParameter(Drive, 1, 2));
        }
        finally
        {
            _drive.CorruptChecksums = false;
        }
    }
}
