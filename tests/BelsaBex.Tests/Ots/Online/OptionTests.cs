using BelsaBex.Communications;
using BelsaBex.Communications.Option.Generation_3;
using BelsaBex.Ots.Devices;
using Xunit;

namespace BelsaBex.Tests.Ots.Online;

/// <summary>The options: the Ethernet module's process data.</summary>
[Collection("Online drives")]
public class OptionTests(OnlineDriveFixture fixture)
{
    [Fact]
    public async Task EthernetModuleStreamsItsProcessDataUntilStopped()
    {
        fixture.StandIn.Gen3.MapProcessData((1, 4));
        fixture.StandIn.Gen3.Parameters[(1, 4, 0)].Value = 321;
        var module = await fixture.Discovery.GetEthernetDeviceInfoAsync(CancellationToken.None, OnlineDriveFixture.ClientIp, OnlineDriveFixture.ModuleIp);
        module.DeviceAddress = DeviceAddress.AddressDrive(2);
        var value = new TaskCompletionSource<int>();
        var ended = new TaskCompletionSource<ProcessDataStreamEndedEventArgs>();
        module.ProcessDataStreamCompleted += (_, e) => ended.TrySetResult(e);

        module.StartStreamingProcessData(d => { if (d.DataCollection?.Count > 0) value.TrySetResult((int)d.DataCollection.First().Value); }, CancellationToken.None);
        Assert.Equal(321, await value.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        module.StopStreamingProcessData();
        var end = await ended.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.True(end.IsStoppedByUserAction);
        Assert.False(module.IsStreamingProcessData);
    }
}
