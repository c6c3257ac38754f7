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
    public async Task EthernetModuleStreamsItsProcessDataToTheEnd()
    {
        // one mapped slot (PUID 5) and its live values 0 to 199 (status Ok, Int32), big-endian;
        // the module's last read ends the stream
        fixture.StandIn.Gen3.Files["/enet/processDataCfg.bin"] = [0, 5, 0, 0, 0, 0];
        fixture.StandIn.Gen3.Files["/enet/processData.bin"] = Enumerable.Range(0, 200).SelectMany(i => new byte[] { 0, 5, 0, 0, 0, 6, 0, 5, 0, 0, 0, (byte)i }).ToArray();
        var module = await fixture.Discovery.GetEthernetDeviceInfoAsync(CancellationToken.None, OnlineDriveFixture.ClientIp, OnlineDriveFixture.ModuleIp);
        module.DeviceAddress = DeviceAddress.AddressDrive(2);
        var data = new List<EthernetProcessData>();
        var ended = new TaskCompletionSource<ProcessDataStreamEndedEventArgs>();
        module.ProcessDataStreamCompleted += (_, e) => ended.TrySetResult(e);

        module.StartStreamingProcessData(data.Add, CancellationToken.None);
        var end = await ended.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Null(end.Exception);
        Assert.False(end.IsStoppedByUserAction);
        Assert.Single(data[0].ConfigCollection!);
        var values = data.Where(d => d.DataCollection != null).SelectMany(d => d.DataCollection!).Select(v => (int)v.Value).ToList();
        Assert.Equal(Enumerable.Range(0, values.Count), values);
        Assert.NotEmpty(values);
        Assert.False(module.IsStreamingProcessData);
    }
}
