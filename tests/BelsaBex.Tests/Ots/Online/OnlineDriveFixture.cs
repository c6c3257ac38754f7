using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Services;
using DriveSimulator;
using Xunit;

namespace BelsaBex.Tests.Ots.Online;

/// <summary>
/// The drive stand-in for the online drive tests (its own pseudo-terminals, the Ethernet option on
/// 127.0.0.3) and the discovery service as the program builds it, on the shipped database.
/// </summary>
public sealed class OnlineDriveFixture : IDisposable
{
    public const string ClientIp = "127.0.0.1", ModuleIp = "127.0.0.3";
    readonly string _folder = Directory.CreateTempSubdirectory("online").FullName;

    public OnlineDriveFixture()
    {
        DriveBase.StatusPollInterval = TimeSpan.FromMilliseconds(100);
        Repro = new DriveDefinitionRepro(Path.Combine(AppContext.BaseDirectory, "Databases"));
        Favourites = new ParameterFavouritesService(Path.Combine(_folder, "Favourites"));
        Discovery = new DiscoveryService(Repro, Favourites, new LuaServiceFactory());
    }

    public StandIn StandIn { get; } = new(ModuleIp);
    public DriveDefinitionRepro Repro { get; }
    public ParameterFavouritesService Favourites { get; }
    public DiscoveryService Discovery { get; }
    public ConnectionAddress Gen2Address => new(StandIn.Gen2Line.PortName, ConnectionType.Serial);
    public ConnectionAddress Gen3Address => new(StandIn.Gen3Line.PortName, ConnectionType.Serial);

    /// <summary>The drive at an address of a link, online.</summary>
    public async Task<DriveBase> OnlineAsync(ConnectionAddress link, int address)
    {
        var drive = (DriveBase)await Discovery.GetDriveAsync(CancellationToken.None, link, address);
        await drive.GoOnLine();
        return drive;
    }

    public void Dispose()
    {
        StandIn.Dispose();
        Directory.Delete(_folder, true);
    }
}

/// <summary>Device tests answer within the protocol's short reply waits, so they run apart from the other tests.</summary>
[CollectionDefinition("Online drives", DisableParallelization = true)]
public sealed class OnlineDriveCollection : ICollectionFixture<OnlineDriveFixture>;
