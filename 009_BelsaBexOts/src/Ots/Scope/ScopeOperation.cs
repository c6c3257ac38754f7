using System.Collections.Generic;
using System.Linq;
using BelsaBex.Communications.Scope;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.IxviVel.UserFiles.OTS;
using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles.OTP;
using OtpScopeSettings = BelsaBex.UserFiles.OTP.ScopeSettings;

namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// How the scope captures: continuously or on a trigger, its source, level, edge, pre-trigger
    /// and sample time (ms), with the choices the drive offers for each.
    /// </summary>
    public partial class ScopeOperation
    {
        #region Settings
        public bool IsContinuousCapture { get; set; }

        public bool IsRisingEdge { get; set; }

        /// <summary>
        /// The share of the capture before the trigger, in per cent.
        /// </summary>
        public ushort PreTrigger { get; set; }

        public ushort SampleTime { get; set; }

        public int ScopeGeneration { get; set; }

        /// <summary>
        /// The trace (from 1) whose channel triggers the capture.
        /// </summary>
        public byte SelectedChannel { get; set; }

        public byte SelectedDigitalInput { get; set; }

        public IParameter SelectedParameter { get; set; }

        public TriggerOption SelectedTriggerOption { get; set; }

        public byte SelectedTrip { get; set; }

        /// <summary>
        /// The trigger level in tenths.
        /// </summary>
        public int TriggerLevel { get; set; }

        /// <summary>
        /// The trigger parameter as the drive names it (100 * group + parameter), for an operation
        /// read before the drive's parameters are at hand.
        /// </summary>
        internal ushort TriggerParameterId { get; set; }
        #endregion

        #region Choices
        public List<TriggerOption> TriggerOptions { get; set; } = new List<TriggerOption>();

        public List<byte> ChannelTrigger { get; set; } = new List<byte>();

        public List<IParameter> AvailableParameters { get; set; } = new List<IParameter>();

        public List<Trip> AvailableTrips { get; set; } = new List<Trip>();

        public List<byte> AvailableDigitalInputs { get; set; } = new List<byte>();
        #endregion

        /// <summary>
        /// The operation as a scope file stores it.
        /// </summary>
        public OtpScopeSettings Create()
        {
            return new OtpScopeSettings
            {
                SampleTime = SampleTime,
                IsContinuousCapture = IsContinuousCapture,
                TriggerSource = (int)(SelectedTriggerOption?.OptionValue ?? 0),
                TriggerDigitalInput = SelectedDigitalInput,
                TriggerChannelNumber = SelectedChannel,
                TriggerParameterId = SelectedParameter != null ? ScopeParameter.GetIndex(SelectedParameter) : TriggerParameterId,
                PreTrigger = PreTrigger,
                TriggerTripCode = SelectedTrip,
                IsTriggerRisingEdge = IsRisingEdge,
                TriggerLevel = TriggerLevel / 10.0
            };
        }

        /// <summary>
        /// Takes the settings of the scope header the drive sent, and gives the channels it
        /// records; a channel's bit comes from the drive's scope metadata.
        /// </summary>
        internal List<IScopeChannel> ReadScopeInfo(IEnumerable<IScopeChannel> available, ScopeInfo info, IxviVelScopeMetaData metaData)
        {
            IsContinuousCapture = info.CaptureMode > 0;
            SampleTime = (ushort)(info.SampleTime / 1000);
            PreTrigger = info.PreTrigger;
            IsRisingEdge = info.TriggerEdgeDetect > 0;
            TriggerLevel = (int)info.TriggerThreshold;
            SelectedTrip = info.TriggerTripCode;
            SelectedTriggerOption = TriggerOptions.FirstOrDefault(o => (int)o.OptionValue == info.TriggerSource) ?? SelectedTriggerOption;
            if (SelectedTriggerOption?.OptionValue == TriggerOption.Option.DigitalInput)
            {
                SelectedDigitalInput = info.TriggerChannelOrDigitalInput;
            }
            else
            {
                SelectedChannel = info.TriggerChannelOrDigitalInput;
            }
            TriggerParameterId = info.TriggerSourceParameter;
            SelectedParameter = AvailableParameters.FirstOrDefault(p => ScopeParameter.GetIndex(p) == TriggerParameterId);

            var channels = new List<IScopeChannel>();
            foreach (var config in info.DataList ?? new List<ChannelConfig>())
            {
                var index = ScopeParameter.GetIndex(config.Parameter);
                var bit = metaData?.Data.FirstOrDefault(m => m.ChannelIndex == index)?.Bit ?? 0;
                var channel = available.FirstOrDefault(c => c.Index == index && c.Bit == bit) ?? available.FirstOrDefault(c => c.Index == index);
                if (channel != null)
                {
                    channel.DecimalPlaces = config.DecimalPlaces;
                    channels.Add(channel);
                }
            }
            return channels;
        }

        /// <summary>
        /// Takes the settings of the scope header the drive sent with its data, and gives the
        /// drive's channels it records.
        /// </summary>
        public List<IScopeChannel> ReadScopeInfoFile(IDrive drive, ScopeInfo info, IxviVelScopeMetaData metaData)
            => ReadScopeInfo(drive.ScopeService.GetAvailableScopeChannels(), info, metaData);
    }
}
