using BelsaBex.Communications.Scope;
using BelsaBex.Ots.IxviVel.DriveFiles;
using BelsaBex.Ots.IxviVel.UserFiles.OTS;
using BelsaBex.Ots.Scope;
using BelsaBex.Tests.Ots.Online;
using Xunit;

namespace BelsaBex.Tests.Ots.Scope;

/// <summary>The scope of an online drive through drive.ScopeService as the scope view drives it, and the scope metadata kept in the drive.</summary>
[Collection("Online drives")]
public class DriveScopeTests(OnlineDriveFixture fixture)
{
    [Fact]
    public async Task Gen3DriveCapturesThroughItsScopeServiceReadsItsSetUpBackAndKeepsTheScopeMetaData()
    {
        // Each test takes the drive online and later offline itself, so tests sharing the
        // fixture's collection start from a known state.
        var drive = await fixture.OnlineAsync(fixture.Gen3Address, 2);
        var channels = drive.ScopeService.GetAvailableScopeChannels();
        IScopeChannel[] traces = [channels.Single(c => c.Index == 1), channels.Single(c => c.Index == 3)];
        var operation = new ScopeOperation { SampleTime = 2, PreTrigger = 20, TriggerLevel = 1234, IsRisingEdge = true };
        // UpdateOperationsLists fills the trigger options and trigger parameters, so it must run
        // before either is chosen from them.
        drive.ScopeService.UpdateOperationsLists(operation);
        operation.SelectedTriggerOption = operation.TriggerOptions.Single(o => o.OptionValue == TriggerOption.Option.Parameter);
        operation.SelectedParameter = operation.AvailableParameters.Single(p => p.ParameterId == "P1-01");
        fixture.StandIn.Gen3.Parameters[(1, 1, 0)].Value = 400;
        // 0xFF00FF00 is larger than int.MaxValue, so unchecked is needed to keep its bit pattern
        // as a negative int.
        var meta = new IxviVelScopeMetaData { Data = [new ChannelMetaData { ChannelIndex = traces[1].Index, Colour = unchecked((int)0xFF00FF00), Scaling = 2, IsVisible = true }] };

        await drive.ScopeService.ConfigureScope([.. traces], operation);
        var readBack = new ScopeOperation();
        var readChannels = await drive.ScopeService.ReadCurrentScopeConfig(readBack);
        await drive.ScopeService.ArmTrigger();
        ScopeDataStream data = default;
        // The callback keeps the last stream it receives, and the asserts read only that one.
        await drive.ScopeService.ReadTriggerData(null!, CancellationToken.None, s => data = s);
        await drive.WriteFileAsync(meta);
        var readMeta = await drive.ReadFileAsync<IxviVelScopeMetaData>();
        await drive.GoOffLine();

        // Reading the setup back from the drive must give the same channels, timing, level, edge
        // and trigger parameter that were configured.
        Assert.Equal(traces, readChannels);
        Assert.Equal((2, 20, 1234, true), (readBack.SampleTime, readBack.PreTrigger, readBack.TriggerLevel, readBack.IsRisingEdge));
        Assert.Equal((TriggerOption.Option.Parameter, "P1-01"), (readBack.SelectedTriggerOption.OptionValue, readBack.SelectedParameter.ParameterId));
        Assert.Equal([400m, 540m], data.DataPackets[^1].Values);
        var channel = Assert.Single(readMeta.Data);
        Assert.Equal((traces[1].Index, unchecked((int)0xFF00FF00), 2f, true), (channel.ChannelIndex, channel.Colour, channel.Scaling, channel.IsVisible));
    }

    [Fact]
    public async Task Gen3DriveRunsItsScopeContinuouslyWithTheDrivesValuesFromTheHeadersChunkToTheRunsEnd()
    {
        var drive = await fixture.OnlineAsync(fixture.Gen3Address, 2);
        var gen3 = fixture.StandIn.Gen3;
        // A short poll delay keeps the continuous run fast enough for the ten-second waits.
        drive.ScopeService.ScopePollDelay = 10;
        var speed = drive.ScopeService.GetAvailableScopeChannels().Single(c => c.Index == 1);
        var packets = new List<ScopeDataPacket>();
        var stopped = new TaskCompletionSource<ScopeTransferStatus>();
        drive.ScopeService.ScopeStopped += (_, e) => stopped.TrySetResult(e.TransferStatus);
        gen3.Parameters[(1, 1, 0)].Value = 300;

        // With a sample time of 2 the four packets are stamped 0, 2, 4 and 6 ms.
        await drive.ScopeService.ConfigureScope([speed], new ScopeOperation { IsContinuousCapture = true, SampleTime = 2 });
        drive.ScopeService.StartScope(CancellationToken.None, s =>
        {
            packets.AddRange(s.DataPackets ?? []);
            // After the third sample the speed changes and the drive's scope is disarmed at the drive: the run ends with one more sample.
            if (packets.Count == 3) lock (gen3) (gen3.Parameters[(1, 1, 0)].Value, gen3.Parameters[(14, 4, 0)].Value) = (700, 0);
        });
        var status = await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await drive.GoOffLine();

        // When the drive disarms the scope, the run ends as Complete rather than failing, after
        // the extra sample at 700.
        Assert.Equal(ScopeTransferStatus.Complete, status);
        Assert.Equal([0.0, 2, 4, 6], packets.Select(p => p.TimeStamp.TotalMilliseconds));
        Assert.Equal([300m, 300, 300, 700], packets.Select(p => Assert.Single(p.Values)));
    }

    [Fact]
    public async Task Gen2DriveRunsItsScopeContinuouslyOnceAndOnlyOnlineAndKeepsNoScopeMetaData()
    {
        var drive = await fixture.OnlineAsync(fixture.Gen2Address, 1);
        drive.ScopeService.ScopePollDelay = 10;
        var dcBus = drive.ScopeService.GetAvailableScopeChannels().Single(c => c.Index == 3);
        var first = new TaskCompletionSource<ScopeDataPacket>();
        var stopped = new TaskCompletionSource<ScopeTransferStatus>();
        drive.ScopeService.ScopeStopped += (_, e) => stopped.TrySetResult(e.TransferStatus);

        await drive.ScopeService.ConfigureScope([dcBus], new ScopeOperation { IsContinuousCapture = true });
        // Ok before the run starts; while it runs the check gives AlreadyOnline, and after going
        // offline it gives InvalidOperation.
        Assert.Equal(StartScopeStatus.Ok, await drive.ScopeService.CanStartScope());
        drive.ScopeService.StartScope(CancellationToken.None, s => first.TrySetResult(s.DataPackets[0]));
        var packet = await first.Task.WaitAsync(TimeSpan.FromSeconds(10));
        var again = await drive.ScopeService.CanStartScope();
        await drive.ScopeService.StopScope();
        var status = await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Gen2 drives keep no scope metadata, so reading it throws NotSupportedException.
        await Assert.ThrowsAsync<NotSupportedException>(() => drive.ReadFileAsync<IxviVelScopeMetaData>());
        await drive.GoOffLine();

        Assert.Equal(540m, Assert.Single(packet.Values));
        Assert.Equal((StartScopeStatus.AlreadyOnline, ScopeTransferStatus.Complete), (again, status));
        Assert.Equal(StartScopeStatus.InvalidOperation, await drive.ScopeService.CanStartScope());
    }
}
