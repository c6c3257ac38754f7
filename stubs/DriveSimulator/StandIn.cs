// Stand-in for a drive: starts the Gen2 and Gen3 drives on their pseudo-terminals and, when asked, the Ethernet option.
namespace DriveSimulator;

/// <summary>The whole stand-in: a Gen2 drive on two serial lines (RS-485 and USB) and a Gen3 drive on one, and optionally the Ethernet option.</summary>
public sealed class StandIn : IDisposable
{
    public StandIn(string? ethernetIp = null)
    {
        Gen2Line = new SerialLine(Gen2Drive.TakeFrame, Gen2.Answer);
        Gen2UsbLine = new SerialLine(Gen2Drive.TakeFrame, Gen2.Answer);
        Gen3Line = new SerialLine(Gen3Drive.TakeFrame, Gen3.Answer);
        if (ethernetIp != null) Ethernet = new EthernetModule(ethernetIp, Gen2, Gen3);
    }

    public Gen2Drive Gen2 { get; } = new();
    public Gen3Drive Gen3 { get; } = new();
    public SerialLine Gen2Line { get; }
    /// <summary>The Gen2 drive's second port (its USB socket), for a second program or link.</summary>
    public SerialLine Gen2UsbLine { get; }
    public SerialLine Gen3Line { get; }
    public EthernetModule? Ethernet { get; }

    public void Dispose()
    {
        Ethernet?.Dispose();
        Gen2Line.Dispose();
        Gen2UsbLine.Dispose();
        Gen3Line.Dispose();
    }
}
