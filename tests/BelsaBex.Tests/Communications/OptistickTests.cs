using System.Text;
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Option.Generation_2;
using BelsaBex.Communications.Parameters;
using DriveSimulator;
using Xunit;

namespace BelsaBex.Tests.Communications;

/// <summary>Device tests answer within the protocol's short reply waits, so they run apart from the other tests.</summary>
[CollectionDefinition(nameof(DeviceLines), DisableParallelization = true)]
public class DeviceLines;

/// <summary>The classic Optistick on its USB serial line: a P2 parameter set and a PLC program written and read back.</summary>
[Collection(nameof(DeviceLines))]
public class OptistickTests
{
    [Fact]
    public void ClassicStickReadsAndWritesParametersAndPlc()
    {
        var standIn = new Optistick();
        using var line = new SerialLine(Optistick.TakeFrame, standIn.Answer);
        var stick = new Optistick2(new CommsConnection(new ConnectionSettings { Address = new ConnectionAddress(line.PortName, ConnectionType.Usb, 115200) }));
        stick.StartComms();
        try
        {
            var set = stick.ReadParametersP(null, default).Result;
            Assert.Equal((OptiDriveType.P2, 3.15m, 1), (set.DriveInfo.DriveType, set.DriveInfo.IoFirmwareVersion, set.ParameterValues[1].ParameterValue));
            set.ParameterValues[1] = new ParameterSetValue(77, true);
            stick.WriteParametersP(set, null, default).Wait();
            Assert.Equal(77, stick.ReadParametersP(null, default).Result.ParameterValues[1].ParameterValue);

            var program = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            stick.WritePlc(null, [.. Encoding.ASCII.GetBytes("OPX;0;00/00/0000;0;0;P2;315\n"), .. program], default).Wait();
            Assert.Equal(program, stick.ReadPlc(null, default).Result[^2048..][..100]);
        }
        finally
        {
            stick.DisconnectComms();
        }
    }
}
