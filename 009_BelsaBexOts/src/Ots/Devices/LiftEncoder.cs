/*
 * Stands for a drive's encoder option, using the drive's connection and device address. Parameter
 * monitors and firmware updates therefore go through OptidriveManager addressed to the drive. It
 * reads nothing of its own: InitialiseValues completes at once, Version stays empty and Trips is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.Parameters;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// The lift encoder option of a generation 3 drive, reached through the drive.
    /// </summary>
    public class LiftEncoder : Device, IOption
    {
        public LiftEncoder(CommsConnection connection, DeviceAddress driveAddress)
        {
            ConnectionManager.UpdateConnection(connection);
            // The encoder has no address of its own; the drive's address is used.
            DeviceAddress = driveAddress;
        }

        public OptionType OptionType => OptionType.Encoder;

        public string DeviceName => "Encoder";

        public string Version { get; private set; } = string.Empty;

        public IEnumerable<Trip> Trips => Enumerable.Empty<Trip>();

        public Task InitialiseValues() => Task.CompletedTask;

        public IParameterMonitor GetParameterMonitor(string name) => new OptidriveManager(ConnectionManager.Connection).GetParameterMonitor(DeviceAddress, name);

        /// <summary>
        /// Programs the encoder through its drive.
        /// </summary>
        public async Task UpdateFirmware(IProgress<ProgressModel> progress, CancellationToken token, string filePath)
        {
            var connection = ConnectionManager.Connection;
            // The connection is started only for this update, and the finally stops it even when
            // the update throws or is cancelled.
            await connection.Start().ConfigureAwait(false);
            try
            {
                await new OptidriveManager(connection).UpdateEncoderAsync(DeviceAddress, filePath, progress, token).ConfigureAwait(false);
            }
            finally
            {
                await connection.Stop(false).ConfigureAwait(false);
            }
        }
    }
}
