using BelsaBex.Communications;
using BelsaBex.Communications.Comms;
using BelsaBex.Communications.Enums;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using DriveSimulator;
using Xunit;

namespace BelsaBex.Tests.Ots.Online;

/// <summary>Firmware programmed through the drive; an Optistick's information and stored drive.</summary>
[Collection("Online drives")]
public class FirmwareAndOptistickTests(OnlineDriveFixture fixture) : IDisposable
{
    readonly string _folder = Directory.CreateTempSubdirectory("firmware").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    string Image(string name, string firstLines)
    {
        var path = Path.Combine(_folder, name);
        File.WriteAllText(path, firstLines + "\n" + new string('x', 700));
        return path;
    }

    [Fact]
    public async Task Gen2DriveFirmwareIsFoundAndProgrammedThroughTheDrive()
    {
        using var standIn = new StandIn();
        standIn.Gen2.Inhibited = true;
        var drive = await fixture.OnlineAsync(new ConnectionAddress(standIn.Gen2Line.PortName, ConnectionType.Serial), 1);
        File.WriteAllLines(Path.Combine(_folder, "drive.upghs"), [":02000000000140BD", ":0000000001FF", "IO_5_0_0_0_3.20_0.00_9.99_OEM_0_10_0"]);

        var found = Assert.Single(await drive.GetUpdateCandidatesAsync(_folder, null!, CancellationToken.None));
        await drive.GoOffLine();
        await drive.Update(fixture.Repro, found.FilePath, null!, null!, CancellationToken.None);

        Assert.Equal(new Version(3, 20), drive.IoVersion.IdlVersion.Version);
    }

    [Fact]
    public async Task Gen3DriveFirmwareIsProgrammedThroughTheDrive()
    {
        var drive = await fixture.OnlineAsync(fixture.Gen3Address, 2);
        var io = Image("drive.iofw", "SIM-G3 2.20");
        var power = Image("drive.upgx", "PS_S2_400V(3)_0_0_0_7.5HP_550_0_0_1.10_1.00_9.99_OEM_1_31_01\nSIM-G3 1.10");
        var updated = false;
        drive.FirmwareUpdated += (_, _) => updated = true;

        Assert.Equal(new Version(1, 10), drive.GetFileinformation(power).VersionNumber);
        await drive.GoOffLine();
        await drive.Update(fixture.Repro, io, power, null!, CancellationToken.None);

        Assert.True(updated);
        Assert.False(drive.IsFirmwareUpdating);
        Assert.Equal((new Version(2, 20, 0, 0), new Version(1, 10, 0, 0)), (drive.IoVersion.IdlVersion.Version, drive.PowerVersion.IdlVersion.Version));
    }

    [Fact]
    public async Task OptistickTellsItsInformationAndGivesTheDriveItHolds()
    {
        var standIn = new Optistick();
        using var line = new SerialLine(Optistick.TakeFrame, standIn.Answer);
        var lua = new LuaServiceFactory().GetNewService(true);
        var connection = new CommsConnection(new ConnectionSettings { Address = new ConnectionAddress(line.PortName, ConnectionType.Usb) });

        var stick = await OptiStickLegacy.CreateOptiStick(connection, lua, CancellationToken.None);
        var drive = await stick.ReadSingleStoredDriveInfo(null!, fixture.Repro, fixture.Favourites, lua, OptiDriveType.P2);

        Assert.Equal(("2.15", OptionType.Analog), (stick.Version, stick.OptionType));
        Assert.Equal(("P2", 0x1000), (drive.DriveTypeName, (int)drive.IdCode));
        Assert.Equal(1, drive.ParameterManager.GetParameter("MinSpeed").ValueRaw.AsInt);
    }

    [Fact]
    public async Task OptistickSmartIsFoundLockedAndUnlocked()
    {
        var standIn = new OptistickSmart();
        using var dongle = new BluegigaDongle(standIn);
        var found = Assert.Single(await new CommsDeviceDiscoverer().SearchForBleDevicesAsync(300, dongle.PortName));
        var connection = new CommsConnection(new ConnectionSettings { Address = new ConnectionAddress(found, dongle.PortName) });

        var stick = await OptiStickLegacy.CreateOptiStick(connection, new LuaServiceFactory().GetNewService(true), CancellationToken.None);
        Assert.Equal((OptionType.OptistickSmart, LockedStatus.Locked), (stick.OptionType, await stick.GetLockedStatus()));
        await stick.UnLock();

        Assert.False(standIn.IsLocked);
        Assert.Equal(LockedStatus.NotLocked, await stick.GetLockedStatus());
    }
}
