using System.Xml.Serialization;
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Scope;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.IxviVel.UserFiles.OTP;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Scope;
using BelsaBex.Ots.Services;
using BelsaBex.ScopeInstance;
using BelsaBex.Tests.Communications;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using Xunit;

namespace BelsaBex.Tests.Ots.Scope;

/// <summary>The drives' scopes through the scope services, against the drive stand-in; captures kept in scope files.</summary>
[Collection("Drive stand-in")]
public class ScopeServiceTests(DriveStandInFixture fixture)
{
    static readonly DeviceAddress Gen2Drive = DeviceAddress.AddressDrive(1), Gen3Drive = DeviceAddress.AddressDrive(2);
    static readonly DriveDefinitionRepro Repro = new(Path.Combine(AppContext.BaseDirectory, "Databases"));

    LegacyScopeService Gen2Scope() => new(() => fixture.Gen2, () => Gen2Drive, () => true, OptiDriveType.P2, null!, null!);

    /// <summary>
    /// A parameter manager is built for the same definition and rating the parameter tests use, so
    /// the trigger can be set on P1-01 by parameter id.
    /// </summary>
    Gen3ScopeService Gen3Scope()
    {
        var definition = Repro.GetDefinition(0x3000, new IdlVersion("25.1.7", ""));
        var parameters = new ParameterManager(definition, Repro.GetRating(definition, 0x0101), new LuaServiceFactory().GetNewService(true));
        return new(() => fixture.Gen3, () => Gen3Drive, () => true, parameters, definition.DriveInformationDefinition.TripCodes);
    }

    /// <summary>
    /// ReadTriggerData reports through a callback. This helper keeps the last stream reported and
    /// returns it once the read finishes.
    /// </summary>
    static async Task<ScopeDataStream> ReadTriggerData(IScopeService service)
    {
        ScopeDataStream data = default;
        await service.ReadTriggerData(null!, CancellationToken.None, s => data = s);
        return data;
    }

    [Fact]
    public async Task Gen2TriggerIsConfiguredArmedAndItsDataRead()
    {
        var service = Gen2Scope();
        var channels = service.GetAvailableScopeChannels();
        IScopeChannel[] traces = [channels.Single(c => c.Index == 1), channels.Single(c => c.Index == 3)];
        var operation = new ScopeOperation { SampleTime = 10, IsRisingEdge = true, TriggerLevel = 5000 };
        service.UpdateOperationsLists(operation);
        // The running drive at speed reference 800 gives the first trace its value of 800.
        await fixture.Gen2.SetSpeedReferenceAsync(Gen2Drive, 800);
        await fixture.Gen2.StartDriveAsync(Gen2Drive);

        await service.ConfigureScope([.. traces], operation);
        await service.ArmTrigger();
        var data = await ReadTriggerData(service);
        await fixture.Gen2.StopDriveAsync(Gen2Drive);

        Assert.Equal(TriggerOption.Option.Channel, operation.SelectedTriggerOption.OptionValue);
        // 512 samples at a sample time of 10 ms: the last one is stamped 511 × 10 = 5110 ms.
        Assert.Equal(512, data.DataPackets.Length);
        Assert.Equal(TimeSpan.FromMilliseconds(5110), data.DataPackets[^1].TimeStamp);
        // Raw values are turned into real ones by each channel's GetTrueValue, matched by position
        // in traces.
        Assert.Equal([800.0, 540.0], data.DataPackets[^1].Values.Select((v, i) => traces[i].GetTrueValue((double)v)));
    }

    /// <summary>A trigger on a parameter over two channels, configured, armed and read.</summary>
    static async Task<(ScopeOperation Operation, IScopeChannel[] Traces, ScopeDataStream Data)> CaptureGen3(Gen3ScopeService service, DriveStandInFixture fixture)
    {
        var channels = service.GetAvailableScopeChannels();
        IScopeChannel[] traces = [channels.Single(c => c.Index == 1), channels.Single(c => c.Index == 3)];
        var operation = new ScopeOperation { SampleTime = 2, PreTrigger = 20, TriggerLevel = 1234, IsRisingEdge = true };
        service.UpdateOperationsLists(operation);
        operation.SelectedTriggerOption = operation.TriggerOptions.Single(o => o.OptionValue == TriggerOption.Option.Parameter);
        operation.SelectedParameter = operation.AvailableParameters.Single(p => p.ParameterId == "P1-01");
        // P1-01 is given 400 before the trigger is armed on it.
        await fixture.Gen3.WriteSingleParameterAsync(Gen3Drive, 1, 1, 400);

        await service.ConfigureScope([.. traces], operation);
        await service.ArmTrigger();
        return (operation, traces, await ReadTriggerData(service));
    }

    [Fact]
    public async Task CaptureIsSavedToAScopeFileAndOpenedWithItsChannelsAndValues()
    {
        var service = Gen3Scope();
        var (operation, traces, data) = await CaptureGen3(service, fixture);
        var files = new FileService();
        // operation.Create() turns the trigger setup into file settings, and GetOperation below
        // turns them back into a ScopeOperation.
        var file = new ScopeFile { FilePath = Path.Combine(Directory.CreateTempSubdirectory("scope").FullName, "capture.scope"), Settings = operation.Create() };
        // Each channel is stored by index and bit, with its position as the channel number, so it
        // can be matched again among the available channels.
        file.Channels.AddRange(traces.Select((c, i) => new ChannelRecord { Id = c.Index, SubIndex = c.Bit, ChannelNumber = i }));
        file.SetData(data.DataPackets.Select(p => new ScopeDataRecord { Time = p.TimeStamp, Values = p.Values.Select(v => (double)v).ToArray() }).ToArray());

        files.SaveScopeFileToPath(file);
        var read = files.OpenScopeFileFromPath(file.FilePath);
        var readOperation = read.Settings.GetOperation();
        // The reopened operation needs its lists filled again before the trigger option and
        // parameter can be compared.
        service.UpdateOperationsLists(readOperation);

        // The reopened records must resolve, by index and bit, to the same channels in the same
        // order.
        Assert.Equal(traces, read.Channels.Select(r => service.GetAvailableScopeChannels().Single(c => c.Index == r.Id && c.Bit == r.SubIndex)));
        Assert.Equal(data.DataPackets.Select(p => p.Values.Select(v => (double)v)), read.GetData().Select(r => r.Values));
        Assert.Equal((operation.TriggerLevel, operation.SelectedTriggerOption, operation.SelectedParameter), (readOperation.TriggerLevel, readOperation.SelectedTriggerOption, readOperation.SelectedParameter));
    }

    [Fact]
    public void LegacyScopeProgramIsOpened()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory("scope").FullName, "capture.osc");
        using (var stream = File.Create(path))
        {
            // The legacy program is written with XmlSerializer, so the file matches what
            // OpenLegacyScopeFileFromPath reads.
            new XmlSerializer(typeof(ScopeProgram)).Serialize(stream, new ScopeProgram
            {
                driveScopeData = new DriveScopeStore { DriveType = "P2", interval = 10, isTriggerMode = true, channelSetting = "1;0;2;0", channelValues = "0;800;125\n10;810;131" }
            });
        }

        var program = new FileService().OpenLegacyScopeFileFromPath(path);
        var channels = Gen2Scope().GetAvailableScopeChannels();
        // Each record's id is matched to a Gen2 channel index, and its channel number is kept
        // beside it.
        var traces = program.GetChannels().Select(r => (r.ChannelNumber, channels.Single(c => c.Index == r.Id))).ToArray();
        var last = program.GetData()[^1];

        // The file's trigger mode opens as a capture that is not continuous, with scope generation
        // 2 and a sample time of 10.
        Assert.Equal((2, false, (ushort)10), (program.GetOperation().ScopeGeneration, program.GetOperation().IsContinuousCapture, program.GetOperation().SampleTime));
        Assert.Equal([0, 2], traces.Select(t => t.ChannelNumber));
        Assert.Equal(TimeSpan.FromMilliseconds(10), last.Time);
        // The last row is time 10 ms with raw values 810 and 131, which GetTrueValue gives as 810
        // and 13.1.
        Assert.Equal([810.0, 13.1], last.Values.Select((v, i) => traces[i].Item2.GetTrueValue(v)));
    }
}
