using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;
using Nito.AsyncEx;
using Xunit;

namespace BelsaBex.Tests.Ots.Online;

/// <summary>What the drive's views ask of an online drive: user defaults, its options, watched parameters.</summary>
[Collection("Online drives")]
public class DriveViewJobsTests(OnlineDriveFixture fixture) : IDisposable
{
    readonly string _folder = Directory.CreateTempSubdirectory("options").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task UserDefaultsAreSavedInTheDriveAndClearedAgain()
    {
        var drive = await fixture.OnlineAsync(fixture.Gen2Address, 1);
        var announced = new List<string?>();
        drive.PropertyChanged += (_, e) => announced.Add(e.PropertyName);
        fixture.StandIn.Gen2.Set[1] = 23;
        await drive.ReadParametersFromDrive();
        var minSpeed = drive.ParameterManager.GetParameter("MinSpeed");

        await drive.SaveUserDefaults();
        Assert.Equal((23, 23, true), (fixture.StandIn.Gen2.UserDefaults[1], minSpeed.UserDefaultRaw.AsInt, drive.HasUserDefaults));
        await drive.ClearUserDefaults();
        await drive.GoOffLine();

        Assert.All(fixture.StandIn.Gen2.UserDefaults, value => Assert.Equal(0, value));
        Assert.Equal((minSpeed.FactoryDefaultRaw.AsInt, false), (minSpeed.UserDefaultRaw.AsInt, drive.HasUserDefaults));
        // PropertyChanged must fire exactly twice, both times for HasUserDefaults, once on save
        // and once on clear. Any other property announced fails the list comparison.
        Assert.Equal([nameof(IDrive.HasUserDefaults), nameof(IDrive.HasUserDefaults)], announced);
    }

    [Fact]
    public async Task LiftEncoderTheDriveReportsIsAddedProgrammedAndRemovedWhenGone()
    {
        var drive = (OptiDrive)await fixture.OnlineAsync(fixture.Gen3Address, 2);
        await drive.GoOffLine();
        var image = Path.Combine(_folder, "encoder.bin");
        File.WriteAllText(image, "SIM-ENC 1.40\n" + new string('x', 700));

        fixture.StandIn.Gen3.Parameters[(0, 5, 0)].Value = OptiDrive.LiftEncoderOptionId;
        await drive.CheckForOption();
        var encoder = Assert.IsType<LiftEncoder>(drive.GetOptionByType(OptionType.Encoder));
        await encoder.UpdateFirmware(null!, CancellationToken.None, image);
        Assert.Equal("1.40", fixture.StandIn.Gen3.EncoderVersion);

        fixture.StandIn.Gen3.Parameters[(0, 5, 0)].Value = 0;
        await drive.CheckForOption();
        Assert.Null(drive.GetOptionByType(OptionType.Encoder));
    }

    [Fact]
    public void WatchedParameterAndTripFollowTheDrive()
    {
        // A monitor hands its values to the thread that started it, as the program's views do; the
        // firmware file page adds its parameters before the Start.
        AsyncContext.Run(async () =>
        {
            var drive = await fixture.OnlineAsync(fixture.Gen3Address, 2);
            var accel = drive.ParameterManager.GetParameter("AccelTime");
            var read = new TaskCompletionSource();
            accel.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(IParameter.ValueRaw) && accel.ValueRaw.AsInt == 77) read.TrySetResult(); };
            var tripped = new TaskCompletionSource();
            drive.TripChanged += (_, _) => { if (drive.CurrentTrip?.Display == "Over current") tripped.TrySetResult(); };

            var monitor = drive.GetParameterMonitor("File selection");
            monitor.AddParameter(accel);
            monitor.Start();
            fixture.StandIn.Gen3.Parameters[(1, 3, 0)].Value = 77;
            fixture.StandIn.Gen3.TripCode = 3;
            // Both the value 77 and the trip must arrive within 20 seconds. Otherwise WaitAsync
            // throws a TimeoutException and the test fails.
            await Task.WhenAll(read.Task, tripped.Task).WaitAsync(TimeSpan.FromSeconds(20));
            monitor.Stop();
            await drive.DriveControl.ResetDriveAsync();
            await drive.GoOffLine();

            Assert.Equal(0, fixture.StandIn.Gen3.TripCode);
        });
    }
}
