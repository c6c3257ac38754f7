using BelsaBex.Communications;
using BelsaBex.Communications.Comms;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Enums;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using DriveSimulator;
using Xunit;

namespace BelsaBex.Tests.Ots.Online;

/// <summary>Firmware programmed through the drive; an Optistick found by the scan, its information and the drives it stores.</summary>
[Collection("Online drives")]
public class FirmwareAndOptistickTests(OnlineDriveFixture fixture) : IDisposable
{
    readonly string _folder = Directory.CreateTempSubdirectory("firmware").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// Writes the given header lines followed by 700 filler characters into the test's folder and
    /// returns the file's path.
    /// </summary>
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
        // The file holds two record lines and a descriptor line, and the assert expects that
        // line's 3.20 as the IO version after programming.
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

        var found = Assert.Single(await drive.GetUpdateCandidatesAsync(_folder, null!, CancellationToken.None));   // the IO image does not open as a power stage one
        Assert.Equal((power, FirmwareFileType.Power, new Version(1, 10)), (found.FilePath, found.FileType, found.VersionNumber));
        await drive.GoOffLine();
        // Update is given the IO image and the power image. Afterwards the FirmwareUpdated event
        // must have fired, the updating flag must be clear, and the versions from the two headers,
        // 2.20 and 1.10, must be read back.
        await drive.Update(fixture.Repro, io, power, null!, CancellationToken.None);

        Assert.True(updated);
        Assert.False(drive.IsFirmwareUpdating);
        Assert.Equal((new Version(2, 20, 0, 0), new Version(1, 10, 0, 0)), (drive.IoVersion.IdlVersion.Version, drive.PowerVersion.IdlVersion.Version));
    }

    [Fact]
    public async Task ClassicOptistickOnABluetoothPortIsAttachedByTheScanAndKeepsEachDriveInItsSlot()
    {
        var standIn = new Optistick { Drive = new Gen2Drive().Answer };
        using var line = new SerialLine(Optistick.TakeFrame, standIn.Answer);
        var lua = new LuaServiceFactory();
        IDrive found = null!;
        fixture.Discovery.DriveDiscovered += Found;
        try
        {
            // As the scan does: the Bluetooth port's drives, then the stick on a drive found on a Bluetooth link.
            await fixture.Discovery.DiscoverDrivesAsync(CancellationToken.None, [new ConnectionAddress(new SerialPortInformation(line.PortName, "BT", SerialPortType.Bluetooth))], 1);
        }
        finally
        {
            // The handler is removed in finally so the shared Discovery service does not keep it
            // after a failure.
            fixture.Discovery.DriveDiscovered -= Found;
        }
        Assert.Equal(ConnectionType.Bluetooth, found.ConnectionAddress!.Value.Type);
        // The stick is opened on the address of the drive the scan found, which the assert above
        // requires to be Bluetooth.
        var stick = await OptiStickLegacy.CreateOptiStick(new CommsConnection(new ConnectionSettings { Address = found.ConnectionAddress.Value }), lua.GetNewService(true), CancellationToken.None);
        Assert.Equal(("2.15", OptionType.BluetoothClassic), (stick.Version, stick.OptionType));

        // The dashboard's writes: the P drive it holds, changed, and an E3 drive (the P2's definition under an E3 drive code).
        var p2 = File.ReadAllText(Path.Combine(fixture.Repro.DatabasePath, "P2_2.31.xml"));
        File.WriteAllText(Path.Combine(_folder, "P2.xml"), p2);
        // The E3 file is the P2 definition with its drive code and type name replaced, so
        // GetDefinition finds it under 0x0003 at version 2.31.
        File.WriteAllText(Path.Combine(_folder, "E3.xml"), p2.Replace("\"0x1000\"", "\"0x0003\"").Replace("\"P2\"", "\"E3\""));
        var repro = new DriveDefinitionRepro(_folder);
        var e3 = repro.GetDefinition(0x0003, new IdlVersion(2.31m));
        var pDrive = await stick.ReadSingleStoredDriveInfo(null!, repro, fixture.Favourites, lua.GetNewService(true), OptiDriveType.P2);
        // MaxSpeed is set to 321 and written back, so the later read can show that the P slot kept
        // the edit after an E3 drive was stored beside it.
        Assert.True(((Parameter)pDrive.ParameterManager.GetParameter("MaxSpeed")).TrySetRaw(321));
        await stick.WriteSingleDriveToStorage(null!, (OptiDriveLegacy)pDrive);
        await stick.WriteSingleDriveToStorage(null!, (OptiDriveLegacy)DriveFactory.CreateFromVirtualDrive(fixture.Favourites, lua.GetNewService(true), e3, "E3", repro.GetRating(e3, 0x0203), "E"));

        var e = await stick.ReadSingleStoredDriveInfo(null!, repro, fixture.Favourites, lua.GetNewService(true), OptiDriveType.E3);
        var p = await stick.ReadSingleStoredDriveInfo(null!, repro, fixture.Favourites, lua.GetNewService(true), OptiDriveType.P2);
        Assert.Equal(("E3", "P2", 321), (e.DriveTypeName, p.DriveTypeName, p.ParameterManager.GetParameter("MaxSpeed").ValueRaw.AsInt));
        void Found(object? sender, DriveDiscoveredEventArgs args) => found = args.Drive;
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
