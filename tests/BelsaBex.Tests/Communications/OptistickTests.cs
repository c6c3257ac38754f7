using System.Text;
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Option.Generation_2;
using DriveSimulator;
using Xunit;

namespace BelsaBex.Tests.Communications;

/// <summary>Device tests answer within the protocol's short reply waits, so they run apart from the other tests.</summary>
[CollectionDefinition(nameof(DeviceLines), DisableParallelization = true)]
public class DeviceLines;

/// <summary>The classic Optistick on its USB serial line: a PLC program written and read back.</summary>
[Collection(nameof(DeviceLines))]
public class OptistickTests
{
    [Fact]
    public void ClassicStickWritesAndReadsPlc()
    {
        var standIn = new Optistick();
        using var line = new SerialLine(Optistick.TakeFrame, standIn.Answer);
        var stick = new Optistick2(new CommsConnection(new ConnectionSettings { Address = new ConnectionAddress(line.PortName, ConnectionType.Usb, 115200) }));
        stick.StartComms();
        try
        {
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
