using BelsaBex.Communications;
using DriveSimulator;
using Xunit;

namespace BelsaBex.Tests.Communications;

/// <summary>
/// One drive stand-in (stubs/DriveSimulator) for all communications tests: the Gen2 drive and the
/// Gen3 drive on their pseudo-terminals, the Ethernet option on 127.0.0.2. The tests share one
/// serial connection per line, as the program does, and run one after another.
/// </summary>
public sealed class DriveStandInFixture : IDisposable
{
    public const string ClientIp = "127.0.0.1", ModuleIp = "127.0.0.2";
    public StandIn StandIn { get; } = new(ModuleIp);
    public LegacyOptidriveManager Gen2 { get; }
    public OptidriveManager Gen3 { get; }

    public DriveStandInFixture()
    {
        Gen2 = new LegacyOptidriveManager();
        Gen2.UpdateCommsToRs485(StandIn.Gen2Line.PortName);
        Gen2.StartComms();
        Gen3 = new OptidriveManager();
        Gen3.UpdateCommsToRs485(StandIn.Gen3Line.PortName);
        Gen3.StartComms();
    }

    public void Dispose()
    {
        Gen2.StopComms();
        Gen3.StopComms();
        StandIn.Dispose();
    }
}

[CollectionDefinition("Drive stand-in")]
public sealed class DriveStandInCollection : ICollectionFixture<DriveStandInFixture>;
