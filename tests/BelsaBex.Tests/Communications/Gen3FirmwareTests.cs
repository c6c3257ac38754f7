using BelsaBex.Communications;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using DriveSimulator;
using Xunit;

namespace BelsaBex.Tests.Communications;

/// <summary>Gen3 drive, power stage and encoder firmware programmed into the stand-in drive over its serial line.</summary>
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

    string Image(string name, string firstLine)
    {
        var path = Path.Combine(_folder, name);
        File.WriteAllText(path, firstLine + "\n" + new string('x', 700));
        return path;
    }

    string Version(IdentityAttributes attribute) =>
        _manager.ReadDriveInformation(_drive, attribute).Attributes[attribute].StringValue;

    [Fact]
    public void DriveAndPowerStageFirmwareAreProgrammed()
    {
        var io = Image("drive.iofw", "SIM-G3 2.20");
        var power = Image("drive.upgx", "PS_S2_400V(3)_0_0_0_7.5HP_550_0_0_1.10_1.00_9.99_OEM_1_31_01\nSIM-G3 1.10");

        _manager.UpdateDriveFirmware(_drive, io, power);

        Assert.Equal(new Version(1, 10), _manager.GetFileInformation(power).VersionNumber);
        Assert.Equal("2.20", Version(IdentityAttributes.SoftwareVersion));
        Assert.Equal("1.10", Version(IdentityAttributes.PowerstageSoftwareVersion));
    }

    [Fact]
    public void EncoderIsProgrammedAndAForeignImageRefused()
    {
        _manager.UpdateEncoder(_drive, Image("encoder.bin", "SIM-ENC 1.30"));
        Assert.Equal("1.30", _standIn.Gen3.EncoderVersion);

        var refused = Assert.Throws<ProgrammingException>(() => _manager.UpdateEncoder(_drive, Image("other.bin", "OTHER-ENC 9.00")));
        Assert.Equal(ProgrammingStatus.FileAndDeviceDoNotMatch, refused.Status);
    }

    public void Dispose()
    {
        _manager.DisconnectComms();
        _standIn.Dispose();
        Directory.Delete(_folder, true);
    }
}
