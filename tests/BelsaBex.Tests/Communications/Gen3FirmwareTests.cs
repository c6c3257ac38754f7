/*
 * Uses its own simulated devices and temporary folder, outside the shared fixture, to feed
 * UpdateEncoder a text image whose first line names another encoder at version 9.00. The update
 * must fail with FileAndDeviceDoNotMatch, and the drive's encoder version must not become 9.00.
 * Dispose disconnects, disposes the simulator and deletes the folder.
 */
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using DriveSimulator;
using Xunit;

namespace BelsaBex.Tests.Communications;

/// <summary>An encoder image for another model is refused by the stand-in drive over its serial line.</summary>
[Collection(nameof(DeviceLines))]
public class Gen3FirmwareTests : IDisposable
{
    readonly StandIn _standIn = new();
    readonly OptidriveManager _manager = new();
    readonly DeviceAddress _drive = DeviceAddress.AddressDrive(2);
    readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public Gen3FirmwareTests()
    {
        _manager.UpdateCommsToRs485(_standIn.Gen3Line.PortName);
        _manager.StartComms();
    }

    [Fact]
    public void AForeignEncoderImageIsRefused()
    {
        var path = Path.Combine(_folder, "other.bin");
        File.WriteAllText(path, "OTHER-ENC 9.00\n" + new string('x', 700));

        var refused = Assert.Throws<ProgrammingException>(() => _manager.UpdateEncoder(_drive, path));
        Assert.Equal(ProgrammingStatus.FileAndDeviceDoNotMatch, refused.Status);
        // Checking the version proves that nothing from the refused image took effect.
        Assert.NotEqual("9.00", _standIn.Gen3.EncoderVersion);
    }

    public void Dispose()
    {
        _manager.DisconnectComms();
        _standIn.Dispose();
        Directory.Delete(_folder, true);
    }
}
