using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using BelsaBex.Communications.Enums;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace BelsaBex.Communications.Discovery
{
    /// <summary>
    /// Carries a Bluetooth LE device found during a scan to subscribers of the discovery event.
    /// </summary>
    public class BleDeviceDiscoveredEventArgs : EventArgs
    {
        public BleDeviceDiscoveredEventArgs(BluetoothLeInformation deviceDiscovered)
        {
            this.DeviceDiscovered = deviceDiscovered;
        }

        public BluetoothLeInformation DeviceDiscovered { get; }
    }

    /// <summary>
    /// Discovery and signal-strength state for one Bluetooth LE device. Each instance runs its own
    /// one-second timer that polls RSSI from the plugin device.
    /// </summary>
    public class BluetoothLeInformation
    {
        /// <summary>
        /// Any advertised name which is less than this value when cleaned is likely invalid.
        /// </summary>
        private const int MinimumNameLength = 7;

        /// <summary>
        /// Timer which when elapsed will run an RSSI update.
        /// </summary>
        private readonly System.Timers.Timer RssiTimer;

        private int _rssi = 0;

        private bool _continueRssiTimer = true;

        public BluetoothLeInformation()
        {
            // AutoReset is false, so the timer fires once per Start. The elapsed handler restarts
            // it only while polling is wanted, so a slow RSSI read never overlaps the next tick.
            this.RssiTimer = new System.Timers.Timer() { Interval = 1000, Enabled = true, AutoReset = false };
            this.RssiTimer.Elapsed += this.RssiTimer_Elapsed;
        }

        public byte[] BluetoothAddress { get; set; }

        /// <summary>
        /// Bluetooth name which is advertised on BLE.
        /// Contains identification bytes for Classic devices and Optistick Smart,
        /// Not for Gen2.
        /// </summary>
        public string AdvertisedDeviceName { get; set; }

        internal IDevice BlePluginDevice { get; set; }

        /// <summary>
        /// Name of Bluetooth device which can be presented to the user.
        /// </summary>
        public string DisplayDeviceName { get; set; }

        /// <summary>
        /// Determines if the Bluetooth Device is an Optistick Smart, Gen2 or something else.
        /// </summary>
        /// <remarks>
        /// Devices include identification in their advertised name.
        /// The identification consists of the name, advertised as HEX, and a two digit checksum.
        /// i.e. "OptDrive0707FD"
        /// The checksum is calculated starting with a seed of the Product ID, and any
        /// additional identification bytes,
        /// adding all the bytes in the identification string to that seed.
        /// </remarks>
        public BluetoothLowEnergyDeviceType DeviceType { get; set; }

        public BluetoothLowEnergyAddressType DeviceAddressType { get; set; }

        /// <summary>
        /// Gets/sets the RSSI - radio signal strength indicator.
        /// Sets the <see cref="RssiUpdated"/> event if successfully updated.
        /// </summary>
        public int Rssi
        {
            get => _rssi;
            set
            {
                if (value != _rssi)
                {
                    _rssi = value;
                    RssiUpdated?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsPairingKeyRequired { get; set; }

        /// <summary>
        /// Event raised when the RSSI is updated.
        /// </summary>
        public event EventHandler RssiUpdated;

        /// <summary>
        /// Runs on a timer thread. RSSI is not polled while the device is connecting or connected,
        /// and the timer is restarted only after the read completes.
        /// </summary>
        private async void RssiTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (BlePluginDevice != null)
            {
                if (this.BlePluginDevice.State is not (Plugin.BLE.Abstractions.DeviceState.Connecting or Plugin.BLE.Abstractions.DeviceState.Connected))
                {
                    try
                    {
                        _ = await BlePluginDevice.UpdateRssiAsync();
                    }
                    catch
                    {
                        // Any failure in the RSSI read ends polling until StartGettingRssiUpdates
                        // is called again. Rssi is still read back from the device below.
                        _continueRssiTimer = false;
                    }

                    this.Rssi = BlePluginDevice.Rssi;
                }
            }

            // The timer is not restarted here once _continueRssiTimer is false, so polling stops
            // after the current tick.
            if (_continueRssiTimer)
            {
                this.RssiTimer.Start();
            }
        }

        public bool StartGettingRssiUpdates()
        {
            this._continueRssiTimer = true;
            this.RssiTimer.Start();
            return true;
        }

        /// <summary>
        /// Only clears the flag and does not stop the timer. A tick already scheduled still runs
        /// once and then does not restart.
        /// </summary>
        public bool StopGettingRssiUpdates()
        {
            this._continueRssiTimer = false;
            return true;
        }

        /// <summary>
        /// Strips the name to its last run of printable ASCII, then tries the Optistick Smart seed
        /// before the Gen2 seed. A name that matches neither, or is shorter than MinimumNameLength,
        /// gives Unknown.
        /// </summary>
        public static BluetoothLowEnergyDeviceType GetDeviceTypeFromName(byte[] advertisedName)
        {
            var cleanedString = CleanBytes(advertisedName);
            if (IsValid(cleanedString, 0x00))
            {
                return BluetoothLowEnergyDeviceType.OptistickSmart;
            }

            if (IsValid(cleanedString, 0x08))
            {
                return BluetoothLowEnergyDeviceType.Gen2DriveBle;
            }

            return BluetoothLowEnergyDeviceType.Unknown;
        }

        /// <summary>
        /// Locates the checksum (2 bytes) to the end of the supplied byte array.
        /// The checksum is calculated from the product ID and any other identification
        /// bytes supplied.
        /// All identification bytes are calculated to generate the checksum.
        /// If a seed is supplied, the calculation will start from the seed
        /// </summary>
        /// <param name="advertisedName">Name of advertised device</param>
        /// <param name="seed">Seed to calculate from</param>
        /// <returns>True if the calculated and supplied checksum match</returns>
        private static bool IsValid(byte[] advertisedName, byte seed)
        {
            if (advertisedName == null || advertisedName.Length < MinimumNameLength)
            {
                return false;
            }

            try
            {
                if (!int.TryParse(Encoding.UTF8.GetString(advertisedName, advertisedName.Length - 4, 2), NumberStyles.HexNumber, null, out int productId)
                    && seed != 0
                    && productId != seed)
                {
                    return false;
                }

                // The last two characters are read as a hex byte and are the expected checksum.
                // Text that is not hex makes the name invalid.
                if (!int.TryParse(Encoding.UTF8.GetString(advertisedName, advertisedName.Length - 2, 2), NumberStyles.HexNumber, null, out int expectedSum))
                {
                    return false;
                }

                var seedCopy = seed;
                // Everything before the checksum is rendered as hex text, and the character codes
                // of that text are added to the seed with 8-bit wraparound. For example, "AB"
                // becomes "4142", giving seed + 0x34 + 0x31 + 0x34 + 0x32 = seed + 0xCB.
                var sum = BitConverter.ToString(advertisedName, 0, advertisedName.Length - 2)
                    .Replace("-", string.Empty)
                    .Aggregate(seedCopy, (current, t) => (byte)(current + (byte)t));
                return sum == expectedSum;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps only bytes in the range 32 to 127. Any other byte discards everything collected so
        /// far, so only the trailing printable run survives. Returns null for null input or when
        /// that run is shorter than MinimumNameLength.
        /// </summary>
        public static byte[] CleanBytes(IEnumerable<byte> nameBytes)
        {
            List<byte> workingBytes = new List<byte>();
            if (nameBytes != null)
            {
                foreach (byte _byte in nameBytes)
                {
                    if (_byte > 31 && _byte < 128)
                    {
                        workingBytes.Add(_byte);
                    }
                    else
                    {
                        //we found some invalid byte, start again.
                        workingBytes.Clear();
                    }
                }
            }

            if (workingBytes.Count >= MinimumNameLength)
            {
                return workingBytes.ToArray();
            }

            return null;
        }
    }
}
