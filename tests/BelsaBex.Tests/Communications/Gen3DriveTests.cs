/*
 * Runs the Gen3 drive at address 2 through the fixture's OptidriveManager, and through a
 * ModbusMaster built on the same connection for register access. Answers are checked against the
 * simulated drive's state in _drive. The monitor test runs inside AsyncContext and waits for the
 * first ParameterValueChanged through a TaskCompletionSource bounded by ten seconds. Values
 * written here stay in the shared drive for later tests.
 */
using BelsaBex.Communications;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;
using BelsaBex.Communications.Parameters;
using BelsaBex.Communications.Scope;
using Nito.AsyncEx;
using Xunit;

namespace BelsaBex.Tests.Communications;

/// <summary>The Gen3 drive's jobs through OptidriveManager and ModbusMaster over the serial line.</summary>
[Collection("Drive stand-in")]
public class Gen3DriveTests(DriveStandInFixture fixture)
{
    static readonly DeviceAddress Drive = DeviceAddress.AddressDrive(2);
    readonly OptidriveManager _manager = fixture.Gen3;
    readonly DriveSimulator.Gen3Drive _drive = fixture.StandIn.Gen3;

    [Fact]
    public void DriveIsIdentified()
    {
        // Only the model name attribute is requested; the test then reads it from Attributes under
        // the same key.
        var info = _manager.ReadDriveInformation(Drive, IdentityAttributes.ModelName);

        Assert.Equal(DeviceType.Drive, info.Type);
        Assert.Equal("SIM-G3-0075", (string)info.Attributes[IdentityAttributes.ModelName]);
        var model = _manager.ReadDriveModelInfo(Drive);
        // Comparing tuples checks all four model fields in one assertion.
        Assert.Equal((0x3000, 123456789UL, 4.00m, (byte)3), (model.IdCode, model.SerialNumber, model.RatedPowerKw, model.OutputPhases));
        _manager.Ping(Drive);
    }

    [Fact]
    public void ParametersAreWrittenReadAndDescribed()
    {
        Assert.Equal(ValueStatus.Ok, _manager.WriteSingleParameter(Drive, 1, 3, 123));
        Assert.Equal(123, (int)_manager.ReadSingleParameter(Drive, 1, 3));

        // The set write takes object and value pairs. The read that follows mixes those two
        // objects with (0, 3), which the drive reports as 540.
        _manager.WriteParameterSet(Drive, [new(new IdlParameterObject(2, 1), 7), new(new IdlParameterObject(2, 2), 8)]);
        Assert.Equal([7, 8, 540], _manager.ReadParameters(Drive, [new IdlParameterObject(2, 1), new IdlParameterObject(2, 2), new IdlParameterObject(0, 3)]).Select(v => (int)v));

        var info = _manager.ReadSingleParameterInfo(Drive, 1, 3);
        Assert.Equal((0, 1000, 123), ((int)info.Minimum, (int)info.Maximum, (int)info.Current));
        // The expected length counts only drive parameters whose group is 255 or lower, so any
        // higher groups are not part of the set.
        Assert.Equal(_drive.Parameters.Keys.Count(k => k.Group <= 255), _manager.ReadParameterSet(Drive).Length);
    }

    [Fact]
    public void MonitorReportsParameterValues()
    {
        // The value is placed on the drive before the monitor starts, so the first change reported
        // for (1, 5) must carry 55.
        _drive.Parameters[(1, 5, 0)].Value = 55;
        var value = AsyncContext.Run(async () =>
        {
            var monitor = _manager.GetParameterMonitor(Drive, "test");
            var changed = new TaskCompletionSource<ValueWithStatus>();
            // TrySetResult ignores every event after the first. WaitAsync fails the test after ten
            // seconds instead of leaving it hanging.
            monitor.ParameterValueChanged += (_, e) => changed.TrySetResult(e.Value);
            monitor.Start();
            monitor.AddParameter(1, 5);
            var result = await changed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            monitor.Stop();
            return result;
        });
        Assert.Equal(55, (int)value);
    }

    [Fact]
    public void DriveIsControlled()
    {
        // 66 is saved as the user default, the factory default gives 60, and the user default
        // brings 66 back.
        _manager.WriteSingleParameter(Drive, 1, 6, 66);
        Assert.True(_manager.SaveUserDefault(Drive));
        Assert.True(_manager.FactoryDefault(Drive));
        Assert.Equal(60, (int)_manager.ReadSingleParameter(Drive, 1, 6));
        Assert.True(_manager.UserDefault(Drive, false));
        Assert.Equal(66, (int)_manager.ReadSingleParameter(Drive, 1, 6));

        // Reset clears trip code 3, which shows as parameter (0, 10) reading 0 afterwards.
        _drive.TripCode = 3;
        Assert.True(_manager.Reset(Drive));
        Assert.Equal(0, (int)_manager.ReadSingleParameter(Drive, 0, 10));
        Assert.True(_manager.Wink(Drive));
    }

    [Fact]
    public async Task ScopeIsConfiguredArmedAndReadBack()
    {
        // The 400 written to (1, 1) is expected as the first channel value of the last packet,
        // taken from source (0, 1). Source (0, 3) gives 540.
        _manager.WriteSingleParameter(Drive, 1, 1, 400);
        await _manager.ConfigureScopeInDriveAsync(Drive, new ScopeConfigFile
        {
            SamplePeriod = 1000,
            ChannelSources = [new IdlParameterObject(0, 1), new IdlParameterObject(0, 3)]
        });
        await _manager.ArmScopeAsync(Drive, true);

        var data = await _manager.ReadScopeTriggerDataAsync(Drive, null);
        var config = await _manager.ReadCurrentScopeConfigAsync(Drive);

        Assert.Equal(2, config.DataList.Count);
        Assert.Equal([400m, 540m], data.DataPackets[^1].Values);
        // After arming and one read of the trigger data, the scope reports that it is not armed.
        Assert.False(await _manager.IsScopeArmedAsync(Drive));
    }

    [Fact]
    public void CustomFilesAreWrittenReadAndDeleted()
    {
        // Byte values wrap from 255 back to 0, giving a 3000-byte pattern that a byte-exact
        // comparison can check.
        var content = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();

        _manager.WriteCustomFile(Drive, "/user/recipe.bin", content);
        Assert.Equal(content, _manager.ReadCustomFile(Drive, "/user/recipe.bin"));
        _manager.DeleteFile(Drive, "/user/recipe.bin");

        Assert.False(_drive.Files.ContainsKey("/user/recipe.bin"));
        // After the delete, a read fails with a FileReadException whose Status is DoesNotExist.
        Assert.Equal(FileStatus.DoesNotExist, Assert.Throws<FileReadException>(() => _manager.ReadCustomFile(Drive, "/user/recipe.bin")).Status);
    }

    [Fact]
    public async Task ModbusRegistersAndIdentificationComeFromTheDrive()
    {
        // The Modbus master shares the manager's connection; unit id 2 is the drive's address.
        var modbus = new ModbusMaster(fixture.Gen3.CommsConnection);

        await modbus.WriteSingleRegister(2, 107, 321);
        await modbus.WriteMultipleRegisters(2, 108, [11, 12]);
        // Register 107 comes from the single write and 108 to 109 from the multiple write, and all
        // three are read back in one request.
        Assert.Equal([321, 11, 12], await modbus.ReadHoldingRegisters(2, 107, 3));
        Assert.Equal("SIM", (await modbus.ReadDeviceIdentification(2)).VendorName);
    }

    [Fact]
    public async Task ModbusErrorsReachTheCaller()
    {
        var modbus = new ModbusMaster(fixture.Gen3.CommsConnection);

        // Unit 9 has no device and gives NoResponseException, while the drive refuses 5000 for
        // register 101 with a ModbusException.
        await Assert.ThrowsAsync<NoResponseException>(() => modbus.ReadHoldingRegisters(9, 101, 1));
        await Assert.ThrowsAsync<ModbusException>(() => modbus.WriteSingleRegister(2, 101, 5000));
    }
}
