using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using DriveSimulator;
using Xunit;

namespace BelsaBex.Tests.Communications;

/// <summary>Gen2 drive firmware files checked against and programmed into a stand-in drive of their own, its enable input open.</summary>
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
    string IoFile(string name, int device)
    {
        var path = Path.Combine(_folder, name);
        File.WriteAllLines(path, [":02000000000140BD", ":0000000001FF", $"IO_5_{device}_0_0_3.20_0.00_9.99_OEM_0_10_0"]);
        return path;
    }

    [Fact]
    public void IoFirmwareIsFoundAndProgrammed()
    {
        var file = IoFile("drive.upghs", 0);
        var found = Assert.Single(_manager.CheckFolderForCompatibleFirmwareFiles(Drive, DriveUpdateMode.Automatic, _folder, null!));
        Assert.Equal(new Version(3, 20), _manager.GetFileInformation(found.FilePath).VersionNumber);

        _manager.UpgradeDriveFirmware(Drive, DriveUpdateMode.Automatic, file, null, true, null!);

        Assert.Equal(3.20m, _manager.DiscoverDrive(Drive).IoFirmwareVersion);
    }

    [Fact]
    public void AFileForAnotherDeviceIsRefused()
    {
        var refused = Assert.Throws<ProgrammingException>(() =>
            _manager.UpgradeDriveFirmware(Drive, DriveUpdateMode.Automatic, IoFile("other.upghs", 1), null, true, null!));
        Assert.Equal(ProgrammingStatus.FileAndDeviceDoNotMatch, refused.Status);
    }

    public void Dispose()
    {
        _manager.DisconnectComms();
        _standIn.Dispose();
        Directory.Delete(_folder, true);
    }
}
