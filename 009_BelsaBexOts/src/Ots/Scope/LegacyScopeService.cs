/*
 * Drives the scope of a generation 2 drive through a manager and an address that are fetched anew
 * on each call. The channel list is read once from an XML file beside the program. ConfigureScope
 * in the base class only stores the channels and the operation; ArmTrigger then sends them to the
 * drive as one settings block. A continuous run polls the live values of the four channel slots. A
 * triggered capture is read back as one buffer per slot and turned into timed packets. The same
 * settings block is what the state watch reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Scope;
using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles.OTP;
using ScopeSettings = BelsaBex.Communications.Scope.ScopeSettings;

namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// The scope of a generation 2 drive: four fixed channels, read live for a continuous run, or
    /// captured on a trigger into a buffer of 512 samples a channel, on the first channel's level
    /// (slope 0 rising). Its channels are listed in Databases/Gen2ScopeChannels.xml.
    /// </summary>
    public class LegacyScopeService : ScopeService
    {
        #region Fields
        /// <summary>
        /// Looked for under the Databases folder of the program's base directory, with
        /// ScopeChannels as the root element.
        /// </summary>
        private const string ChannelListFile = "Gen2ScopeChannels.xml";
        /// <summary>
        /// Called on each use, so every request goes to whatever manager and address the funcs
        /// return at that moment.
        /// </summary>
        private readonly Func<LegacyOptidriveManager> _manager;
        private readonly Func<DeviceAddress> _address;
        /// <summary>
        /// Only decides HasE3Limitation.
        /// </summary>
        private readonly OptiDriveType _driveType;
        #endregion

        public LegacyScopeService(Func<LegacyOptidriveManager> manager, Func<DeviceAddress> address, Func<bool> isOnline, OptiDriveType driveType, IParameterManager parameters, IEnumerable<Trip> trips)
            : base(isOnline, parameters, trips)
        {
            _manager = manager;
            _address = address;
            _driveType = driveType;
        }

        #region Properties
        public override int ScopeGeneration => 2;

        public override int NumberOfSupportedScopeChannels => 4;

        public override bool HasE3Limitation => _driveType == OptiDriveType.E3;

        public override int ScopePollDelay { get; set; } = 50;

        /// <summary>
        /// Parameter is not offered. The order here is the order of the choices, so Channel is
        /// picked when the operation's choice is not among them.
        /// </summary>
        protected override IEnumerable<TriggerOption.Option> Options => new[] { TriggerOption.Option.Channel, TriggerOption.Option.DigitalInput, TriggerOption.Option.Trips };

        /// <summary>
        /// The drive's numbers of the four channels, 0 for none.
        /// </summary>
        private byte[] Indexes => Enumerable.Range(0, 4).Select(i => i < Channels.Count ? (byte)Channels[i].Index : (byte)0).ToArray();
        #endregion

        #region Configuration
        /// <summary>
        /// Runs once, through the cache in GetAvailableScopeChannels, so a missing or malformed
        /// file throws there. Each Channel element becomes one ScopeChannel, and those same
        /// instances are handed out from then on.
        /// </summary>
        protected override IEnumerable<IScopeChannel> CreateChannels()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Databases", ChannelListFile);
            using (var stream = File.OpenRead(path))
            {
                var list = (List<ScopeChannelDefinition>)new XmlSerializer(typeof(List<ScopeChannelDefinition>), new XmlRootAttribute("ScopeChannels")).Deserialize(stream);
                return list.Select(c => new ScopeChannel(c));
            }
        }

        /// <summary>
        /// The drive takes the settings when the trigger is armed.
        /// </summary>
        protected override Task ConfigureAsync() => Task.CompletedTask;

        public override async Task<List<IScopeChannel>> ReadCurrentScopeConfig(ScopeOperation operation)
        {
            var settings = await _manager().ReadScopeSettingsAsync(_address()).ConfigureAwait(false);
            var available = GetAvailableScopeChannels();
            // Channels is set before the trigger level is converted below, because that conversion
            // scales by the first of these channels. Slot indexes with no listed channel are
            // dropped and the rest keep slot order, so indexes 7, 0, 12, 0 give two channels when
            // 0 is not in the list.
            Channels = new[] { settings.Channel1Index, settings.Channel2Index, settings.Channel3Index, settings.Channel4Index }
                .Select(i => available.FirstOrDefault(c => c.Index == i)).Where(c => c != null).ToList();
            // ArmTrigger sends command 1, so a drive armed by this service reads back as a
            // triggered capture.
            operation.IsContinuousCapture = settings.ScopeCommand == 0;
            // The drive counts trigger modes from 0 and TriggerOption counts from 1, so mode 0 is
            // Channel, 1 is DigitalInput and 2 is Trips.
            operation.SelectedTriggerOption = new TriggerOption((TriggerOption.Option)(settings.TriggerMode + 1));
            operation.IsRisingEdge = settings.TriggerSlope == 0;
            // Converts the raw level to tenths: with 2 decimal places a raw 1250 gives 1250 * 10 /
            // 100 = 125, that is 12.5. ArmTrigger does the inverse.
            operation.TriggerLevel = (int)(settings.TriggerLevel * 10 / Math.Pow(10, TriggerChannelDecimalPlaces));
            operation.SampleTime = (ushort)settings.SampleTime;
            operation.PreTrigger = (ushort)settings.PreTrigger;
            operation.SelectedDigitalInput = (byte)settings.DigitalInput;
            operation.SelectedTrip = (byte)settings.TripCode;
            // Fills the choices and swaps the new trigger option for the equal instance in the
            // list.
            UpdateOperationsLists(operation);
            Operation = operation;
            return Channels;
        }

        /// <summary>
        /// The drive triggers on the first channel, in its raw units.
        /// </summary>
        private int TriggerChannelDecimalPlaces => Channels.FirstOrDefault()?.DecimalPlaces ?? 0;
        #endregion

        #region Capture
        public override Task ArmTrigger()
        {
            var operation = Operation;
            var indexes = Indexes;
            // All settings go in one block, and the drive takes them only now. A level of 125
            // tenths on a first channel with 2 decimal places goes out as 125 / 10.0 * 100 = 1250.
            // An unset trigger option counts as Channel, which is mode 0.
            return _manager().SetupTriggerInDriveAsync(_address(), new ScopeSettings
            {
                ScopeCommand = 1,
                TriggerMode = (int)(operation.SelectedTriggerOption?.OptionValue ?? TriggerOption.Option.Channel) - 1,
                TriggerSlope = operation.IsRisingEdge ? 0 : 1,
                TriggerLevel = (int)(operation.TriggerLevel / 10.0 * Math.Pow(10, TriggerChannelDecimalPlaces)),
                DigitalInput = operation.SelectedDigitalInput,
                SampleTime = operation.SampleTime,
                PreTrigger = operation.PreTrigger,
                TripCode = operation.SelectedTrip,
                Channel1Index = indexes[0],
                Channel2Index = indexes[1],
                Channel3Index = indexes[2],
                Channel4Index = indexes[3]
            });
        }

        /// <summary>
        /// Reads the live values of the channels each poll delay.
        /// </summary>
        protected override async Task RunAsync(Action<ScopeDataStream> dataAction, CancellationToken token)
        {
            // The slots are read once, so a reconfigure during the run does not change what is
            // polled.
            var indexes = Indexes;
            // Only slots with a channel give values, so each packet has one value per configured
            // channel, in slot order.
            var used = Enumerable.Range(0, 4).Where(i => indexes[i] != 0).ToArray();
            // Timestamps are the time since the run began on this side, not drive sample times.
            var time = Stopwatch.StartNew();
            while (true)
            {
                // Cancellation from StopScope or from the caller's token ends the loop by throwing
                // here or in the delay. The base class's run task treats this as a normal stop.
                token.ThrowIfCancellationRequested();
                var data = await _manager().ReadChannelValuesAsync(_address(), indexes[0], indexes[1], indexes[2], indexes[3], token).ConfigureAwait(false);
                var values = new[] { data.Channel1Data, data.Channel2Data, data.Channel3Data, data.Channel4Data };
                dataAction(new ScopeDataStream
                {
                    TransferStatus = ScopeTransferStatus.Ok,
                    DataPackets = new[] { new ScopeDataPacket { TimeStamp = time.Elapsed, Values = used.Select(i => (decimal)values[i]).ToArray(), Units = new int[used.Length] } }
                });
                // The pause comes after each read, so one cycle lasts the read time plus
                // ScopePollDelay, which is 50 ms by default.
                await Task.Delay(ScopePollDelay, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Nothing is sent to the drive; the run loop ends by cancellation alone.
        /// </summary>
        protected override Task StopAsync(bool wasRunning) => Task.CompletedTask;

        public override async Task ReadTriggerData(IProgress<ProgressModel> progress, CancellationToken token, Action<ScopeDataStream> dataAction)
        {
            var indexes = Indexes;
            var data = await _manager().ReadScopeTriggerDataAsync(_address(), indexes[0], indexes[1], indexes[2], indexes[3], progress, token).ConfigureAwait(false);
            // Slots that returned no samples are dropped, so the values of each packet line up
            // with the non-empty slots.
            var channels = new[] { data.Channel1Data, data.Channel2Data, data.Channel3Data, data.Channel4Data }.Where(c => c.Length > 0).ToArray();
            // Packets stop at the shortest buffer, so every packet has a value for each channel.
            // With no data at all the stream has no packets.
            var samples = channels.Length == 0 ? 0 : channels.Min(c => c.Length);
            // Sample k is stamped k times the operation's sample time in ms, so a 2 ms sample time
            // gives 0, 2, 4 ms and so on.
            dataAction(new ScopeDataStream
            {
                TransferStatus = ScopeTransferStatus.Ok,
                DataPackets = Enumerable.Range(0, samples).Select(k => new ScopeDataPacket
                {
                    TimeStamp = TimeSpan.FromMilliseconds(k * Operation.SampleTime),
                    Values = channels.Select(c => (decimal)c[k]).ToArray(),
                    Units = new int[channels.Length]
                }).ToArray()
            });
        }

        protected override async Task<ScopeMonitorInfo> ReadMonitorInfoAsync(CancellationToken token)
        {
            var settings = await _manager().ReadScopeSettingsAsync(_address(), token).ConfigureAwait(false);
            // A ready buffer means the trigger has fired, so a request that is still flagged no
            // longer counts as armed.
            var isReady = settings.ScopeStatus.HasFlag(ScopeStatusInfo.IsTriggerDataReady);
            var isArmed = settings.ScopeStatus.HasFlag(ScopeStatusInfo.IsTriggerRequested) && !isReady;
            // A running continuous scope reports Capturing whatever the drive says. Otherwise an
            // armed trigger reports Idle, and anything else reports NotAvailable.
            return new ScopeMonitorInfo
            {
                IsContinuousCapture = IsScopeRunning || settings.ScopeCommand == 0,
                IsTriggerDataAvailable = isReady,
                Status = IsScopeRunning ? ScopeStatus.Capturing : isArmed ? ScopeStatus.Idle : ScopeStatus.NotAvailable
            };
        }
        #endregion
    }
}
