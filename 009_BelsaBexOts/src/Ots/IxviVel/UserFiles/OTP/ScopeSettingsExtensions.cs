using System;
using BelsaBex.Ots.Scope;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.IxviVel.UserFiles.OTP
{
    /// <summary>
    /// The scope operation a scope file or preset stores.
    /// </summary>
    public static class ScopeSettingsExtensions
    {
        /// <summary>
        /// The choices are left empty; the drive's scope service fills them.
        /// </summary>
        public static ScopeOperation GetOperation(this ScopeSettings settings)
        {
            return new ScopeOperation
            {
                SampleTime = (ushort)settings.SampleTime,
                IsContinuousCapture = settings.IsContinuousCapture,
                SelectedTriggerOption = settings.TriggerSource > 0 ? new TriggerOption((TriggerOption.Option)settings.TriggerSource) : null,
                SelectedDigitalInput = (byte)settings.TriggerDigitalInput,
                SelectedChannel = (byte)settings.TriggerChannelNumber,
                TriggerParameterId = settings.TriggerParameterId,
                PreTrigger = settings.PreTrigger,
                SelectedTrip = settings.TriggerTripCode,
                IsRisingEdge = settings.IsTriggerRisingEdge,
                TriggerLevel = (int)Math.Round(settings.TriggerLevel * 10)
            };
        }
    }
}
