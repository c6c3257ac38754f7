/*
 * Each test builds its own simulated devices and temporary folder, apart from the shared fixture,
 * so a refused or partial programming run cannot disturb other tests. Dispose disconnects,
 * disposes the simulator and deletes the folder. IoFile writes a small firmware file whose last
 * line carries the processor and, in hex, the device. The tests vary those two fields to get a
 * file that does not match the drive and one that matches the display.
 */
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Option.Generation_2;
using DriveSimulator;
using Xunit;

namespace BelsaBex.Tests.Communications;

/// <summary>Gen2 drive and remote display firmware files checked against stand-ins of their own (the drive's enable input open), the display's programmed.</summary>
[Collection(nameof(DeviceLines))]
public class Gen2FirmwareTests : IDisposable
{
    static readonly DeviceAddress Drive = DeviceAddress.AddressDrive(1);
    readonly StandIn _standIn = new();
    readonly LegacyOptidriveManager _manager = new();
    readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public Gen2FirmwareTests()
    {
        _standIn.Gen2.Inhibited = true;
        _manager.UpdateCommsToRs485(_standIn.Gen2Line.PortName);
        _manager.StartComms();
    }

    /// <summary>An I/O file: image records, then processor_device_serial_sub_new_min_max_oem_target_type_subtype.</summary>
    /// <remarks>The image's first word is its version in hundredths (3.20 here), as the stand-in reads it.</remarks>
    string IoFile(string name, int device, int processor = 5)
    {
        var path = Path.Combine(_folder, name);
        File.WriteAllLines(path, [":02000000000140BD", ":0000000001FF", $"IO_{processor}_{device:X}_0_0_3.20_0.00_9.99_OEM_0_10_0"]);
        return path;
    }

    [Fact]
    public void AFileForAnotherDeviceIsRefused()
    {
        // Device 1 with processor 5 does not match the drive at address 1, so the update throws a
        // ProgrammingException whose Status is FileAndDeviceDoNotMatch.
        var refused = Assert.Throws<ProgrammingException>(() =>
            _manager.UpgradeDriveFirmware(Drive, DriveUpdateMode.Automatic, IoFile("other.upghs", 1), null, true, null!));
        Assert.Equal(ProgrammingStatus.FileAndDeviceDoNotMatch, refused.Status);
    }

    [Fact]
    public void RemoteDisplayIsProgrammedAndAForeignFileRefused()
    {
        var display = new RemoteDisplay();
        // The display answers on a serial line of its own, split into records by
        // BootLoader.TakeRecord, and is reached through a USB-type connection rather than the
        // manager.
        using var line = new SerialLine(BootLoader.TakeRecord, display.Answer);
        var connection = new CommsConnection(new ConnectionSettings { Address = new ConnectionAddress(line.PortName, ConnectionType.Usb) });
        connection.Start().Wait();
        var updater = new DisplayGen2(connection);

        // A drive file (device 0, default processor 5) is refused for the OptiPort2. Only device
        // 17 with processor 2 is accepted, and its image version ends up in the display's loader.
        var refused = Assert.ThrowsAsync<ProgrammingException>(() => updater.UpdateRemoteDisplay(Gen2DisplayType.OptiPort2, null!, IoFile("drive.upghs", 0), default)).Result;
        Assert.Equal(ProgrammingStatus.FileAndDeviceDoNotMatch, refused.Status);
        updater.UpdateRemoteDisplay(Gen2DisplayType.OptiPort2, null!, IoFile("optiport.upghs", 17, processor: 2), default).Wait();
        connection.Stop(false).Wait();

        Assert.Equal(320, display.Loader.Version);
    }

    public void Dispose()
    {
        _manager.DisconnectComms();
        _standIn.Dispose();
        Directory.Delete(_folder, true);
    }
}
