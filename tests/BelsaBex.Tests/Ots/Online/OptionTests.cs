using BelsaBex.Communications.Option.Generation_3;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using Xunit;

namespace BelsaBex.Tests.Ots.Online;

/// <summary>The Ethernet module as the scan finds and attaches it: its process data streamed, its firmware and web pages programmed.</summary>
[Collection("Online drives")]
public class OptionTests(OnlineDriveFixture fixture)
{
    [Fact]
    public async Task EthernetModuleAttachedByTheScanStreamsWhileItsDriveIsOnlineAndIsProgrammed()
    {
        fixture.StandIn.Gen3.MapProcessData((1, 3));
        fixture.StandIn.Gen3.Parameters[(1, 3, 0)].Value = 321;
        var modules = new List<EthernetModule>();
        var drives = new List<IDrive>();
        EthernetModule module;
        // The handlers are local functions that fill the two lists. The finally block can remove
        // them because each method-group conversion uses the same closure and method, so the
        // delegates compare equal.
        fixture.Discovery.EthernetDeviceDiscovered += FoundModule;
        fixture.Discovery.DriveDiscovered += FoundDrive;
        try
        {
            // As the scan does: the modules answering its broadcast, the drives behind the module, each given the module.
            await fixture.Discovery.DiscoverEthernetDeviceAsync(CancellationToken.None, [OnlineDriveFixture.ClientIp]);
            // Single throws unless exactly one discovered module has the fixture's module address,
            // so a missing or repeated answer fails here.
            module = modules.Single(m => m.ModuleIp.ToString() == OnlineDriveFixture.ModuleIp);
            await fixture.Discovery.DiscoverDrivesAsync(CancellationToken.None, [module.ConnectionAddress!.Value], 2);
        }
        finally
        {
            fixture.Discovery.EthernetDeviceDiscovered -= FoundModule;
            fixture.Discovery.DriveDiscovered -= FoundDrive;
        }
        // Drives are only linked to the module after discovery ends, in the way the scan does it.
        drives.ForEach(d => d.ConnectedOptions.Add(module));
        var drive = (DriveBase)drives.Single(d => d.Generation == 3);
        await drive.GoOnLine();
        Assert.Equal((OnlineMode.Online, 2), (module.OnlineMode, (int)module.DeviceAddress.SlaveId));

        // The dashboard streams while the module is online: its rows are the drive's parameters the config names.
        var row = new TaskCompletionSource<string>();
        var value = new TaskCompletionSource<int>();
        var ended = new TaskCompletionSource<ProcessDataStreamEndedEventArgs>();
        module.ProcessDataStreamCompleted += (_, e) => ended.TrySetResult(e);
        module.StartStreamingProcessData(d =>
        {
            // TrySetResult keeps only the first row and value seen, so later stream callbacks
            // cannot change the outcome. A parameter the manager does not know yields an empty id,
            // and the P1-03 check then fails.
            if (d.ConfigCollection?.FirstOrDefault() is { ParameterInfo: not null } config) row.TrySetResult(drive.ParameterManager.GetParameter(config.ParameterId!)?.ParameterId ?? "");
            if (d.DataCollection?.Count > 0) value.TrySetResult((int)d.DataCollection.First().Value);
        }, CancellationToken.None);
        Assert.Equal(("P1-03", 321), (await row.Task.WaitAsync(TimeSpan.FromSeconds(30)), await value.Task.WaitAsync(TimeSpan.FromSeconds(30))));
        module.StopStreamingProcessData();
        // Stopping through StopStreamingProcessData must raise the completion event flagged as a
        // user stop, not as a failure.
        Assert.True((await ended.Task.WaitAsync(TimeSpan.FromSeconds(30))).IsStoppedByUserAction);
        await drive.GoOffLine();
        Assert.Equal(OnlineMode.Offline, module.OnlineMode);

        // The update wizard programs the module's firmware and web pages through it.
        var folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            File.WriteAllText(Path.Combine(folder, "module.enetfw"), "SIM-ENET 1.20\n" + new string('f', 600));
            File.WriteAllText(Path.Combine(folder, "module.enetres"), "SIM-WEB 1.05\n" + new string('w', 300));
            await module.UpdateGen3FirmwareAsync(null!, Path.Combine(folder, "module.enetfw"), Path.Combine(folder, "module.enetres"), null!, CancellationToken.None);
            Assert.Equal(("1.20", "1.05"), (fixture.StandIn.Gen3.EthernetVersion, fixture.StandIn.Gen3.WebserverVersion));
        }
        finally
        {
            // Runs even when programming throws, so the temporary folder is removed in every case.
            Directory.Delete(folder, true);
        }
        void FoundModule(object? sender, EthernetModuleDiscoveredEventArgs e) => modules.Add(e.DiscoveredModule);
        void FoundDrive(object? sender, DriveDiscoveredEventArgs e) => drives.Add(e.Drive);
    }
}
