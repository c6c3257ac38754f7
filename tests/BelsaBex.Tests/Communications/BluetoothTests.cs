/*
 * Drives Bluetooth LE end to end through a BluegigaDongle: a raw serial write first leaves a scan
 * running, discovery must still find exactly one device, and an OptistickSmart driver built on a
 * CommsConnection to that device then reads its information, locks and unlocks, changes the
 * pairing code, and round-trips a parameter set and a PLC program. Comms are started before any
 * call and disconnected in finally, so the port is released even when an assert fails.
 */
using System.Text;
using BelsaBex.Communications;
using BelsaBex.Communications.Comms;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Parameters;
using DriveSimulator;
using Xunit;
using Smart = BelsaBex.Communications.Option.Generation_2.OptistickSmart;

namespace BelsaBex.Tests.Communications;

/// <summary>Bluetooth LE: discovery and an Optistick Smart through the Bluegiga dongle stand-in.</summary>
[Collection(nameof(DeviceLines))]
public class BluetoothTests
{
    [Fact]
    public void DongleFindsTheSmartStickWhichIsReadLockedPairedAndCopied()
    {
        var stick = new DriveSimulator.OptistickSmart();
        using var dongle = new BluegigaDongle(stick);
        // A scan that an earlier program left running (BGAPI gap discover) is ended, and the new scan still runs.
        using (var port = new System.IO.Ports.SerialPort(dongle.PortName)) { port.Open(); port.Write(new byte[] { 0, 1, 6, 2, 1 }, 0, 5); }
        // Assert.Single fails if no device or more than one device answers the scan.
        var found = Assert.Single(new CommsDeviceDiscoverer().SearchForBleDevicesAsync(300, dongle.PortName).Result);
        Assert.Equal((BluetoothLowEnergyDeviceType.OptistickSmart, "Optistick Smart"), (found.DeviceType, found.DisplayDeviceName));

        var smart = new Smart(new CommsConnection(new ConnectionSettings { Address = new ConnectionAddress(found, dongle.PortName) }));
        smart.StartComms();
        try
        {
            var info = smart.ReadOptistickInformationAsync(default).Result;
            Assert.Equal((OptistickType.OptistickSmart, 2.80m, 2233445566UL), (info.OptistickType, info.AppVersion, info.SerialNumber));

            smart.UnlockAsync(default).Wait();
            Assert.NotEqual(OptistickSmartStatus.IsLocked, smart.GetOptistickSmartStatus(default).Result);
            smart.LockAsync(default).Wait();
            Assert.Equal(OptistickSmartStatus.IsLocked, smart.GetOptistickSmartStatus(default).Result);
            smart.ChangePairingCodeAsync(654321, default).Wait();
            // The pairing code is read from the simulated stick object itself, so this proves the
            // write reached the device.
            Assert.Equal(654321, stick.PairingCode);

            var set = smart.ReadParametersP(null, default).Result;
            set.ParameterValues[1] = new ParameterSetValue(77, true);
            smart.WriteParametersP(set, null, default).Wait();
            Assert.Equal(77, smart.ReadParametersP(null, default).Result.ParameterValues[1].ParameterValue);
            var program = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
            smart.WritePlc(null, [.. Encoding.ASCII.GetBytes("OPX;0;00/00/0000;0;0;P2;315\n"), .. program], default).Wait();
            // Only the last 2048 bytes of the read-back are taken and their first 40 compared; for
            // a 3000-byte result that is bytes 952 to 991.
            Assert.Equal(program, smart.ReadPlc(null, default).Result[^2048..][..40]);
        }
        finally
        {
            smart.DisconnectComms();
        }
    }

}
