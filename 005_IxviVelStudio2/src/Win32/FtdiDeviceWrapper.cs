/*
 * Wraps one FTDI device as observable properties and reads or sets its latency timer. Scan lists
 * the attached devices and gives each its list position as Index. The constructor opens the device
 * by that index, copies its COM port, IDs and serial number, closes it, and then reads the latency
 * from the registry. The registry key name is built from Vid, Pid and SerialNumber, so these must
 * be set before any latency read or registry write.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.FTDI;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System;

namespace IxviVelStudio2.Win32
{
    public partial class FtdiDeviceWrapper : ObservableObject
    {
        [ObservableProperty]
        private FtdiDevice _device;

        [ObservableProperty]
        private byte _latency;

        [ObservableProperty]
        private ushort _pid;

        [ObservableProperty]
        private string _serialNumber;

        [ObservableProperty]
        private string _serialPort;

        [ObservableProperty]
        private ushort _vid;
        public FtdiDeviceWrapper(FtdiDevice device)
        {
            Device = device;

            // Inits the Serial Port, VID, and PID for the FTDI Device - very convoluted but works...
            var driver = new FTDIDriver();
            driver.OpenByIndex(device.Index); // open
            driver.GetCOMPort(out var port);
            SerialPort = port;
            var type = FT_DEVICE.FT_DEVICE_UNKNOWN;
            driver.GetDeviceType(ref type);
            // All bits are set until the driver fills the value; the high 16 bits become Vid and
            // the low 16 become Pid, so 0x12345678 gives Vid 0x1234 and Pid 0x5678.
            var id = 0xFFFFFFFF;
            _ = driver.GetDeviceID(ref id);
            Vid = (ushort)(id >> 16);
            Pid = (ushort)id;
            _ = driver.GetSerialNumber(out var sn);
            SerialNumber = sn;
            driver.Close(); // close

            // This runs last because the key name needs Vid, Pid and SerialNumber.
            GetLatencyViaRegistry();
        }


        public void GetLatencyViaRegistry()
        {
            // GetValue returns the default 16 when the key exists without the value, and null when
            // the key is missing; null fails the int test, so Latency keeps its old value.
            var latencyLookup = Microsoft.Win32.Registry.GetValue(GetLatencyTimerKeyName(), "LatencyTimer", 16); // default latency timer for FTDI driver is 16 ms
            if (latencyLookup is int value)
            {
                Latency = (byte)value;
            }
        }

        private string GetLatencyTimerKeyName()
        {
            // X4 pads to four uppercase hex digits, so 0xAB gives 00AB; in the key path the serial
            // number is followed by the letter A.
            var vidHex = $"{Vid:X4}";
            var pidHex = $"{Pid:X4}";
            return $"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\FTDIBUS\\VID_{vidHex}+PID_{pidHex}+{SerialNumber}A\\0000\\Device Parameters";
        }


        public void SetLatencyViaDriver(byte latency)
        {
            var driver = new FTDIDriver();
            driver.OpenByIndex(Device.Index); // open
            driver.SetLatencyTimer(latency);
            driver.Close(); // close
        }

        public void SetLatencyViaRegistry(byte latency)
        {
            // A latency of zero is written as 1.
            if (latency == 0)
                latency = 1;

            // the serial number is placed into a shell command, so only plain characters are accepted
            if (SerialNumber != null && !SerialNumber.All(char.IsLetterOrDigit))
                return;

            string arguments;
            var keyname = GetLatencyTimerKeyName();
            arguments = $"/c reg add \"{keyname}\" /v LatencyTimer /t REG_DWORD /d {latency} /f";

            var startInfo = new ProcessStartInfo
            {
                Arguments = arguments,
                ErrorDialog = false,
                FileName = "cmd.exe",
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = true,
                Verb = "runas" // highest privilege
            };
            try
            {
                // The started process is not awaited, and Process.Start throws if the elevation
                // prompt is declined.
                _ = Process.Start(startInfo);
            }
            catch(Exception) // process failed to start?
            {
                // just swallow it
            }
            finally
            {
                // The reread runs whether or not the write happened, so Latency shows what the
                // registry holds afterward.
                Thread.Sleep(TimeSpan.FromMilliseconds(500)); // give the elevated process time to write the value
                // get value again
                GetLatencyViaRegistry();
            }
        }
        


        public static FtdiDevice[] Scan()
        {
            var driver = new FTDIDriver();
            var numDevices = driver.GetNumberOfDevices();
            var nodes = new FT_DEVICE_INFO_NODE[numDevices];
            driver.GetDeviceList(nodes);
            var result = new FtdiDevice[numDevices];
            for (uint i = 0; i < numDevices; i++)
            {
                // The loop index becomes the device Index that OpenByIndex uses later.
                result[i] = nodes[i].ToDevice(i);
            }
            return result;
        }

    }
}
