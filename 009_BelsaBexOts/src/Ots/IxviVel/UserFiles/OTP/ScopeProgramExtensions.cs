using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelsaBex.Ots.Scope;
using BelsaBex.ScopeInstance;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.IxviVel.UserFiles.OTP
{
    /// <summary>
    /// A generation 2 scope program file read as a scope capture. Its channelSetting holds the
    /// channel number of each trace, 0 for none, separated by ';'; its channelValues holds one line
    /// a sample: the time in ms, then the raw value of each used trace, separated by ';'.
    /// </summary>
    public static class ScopeProgramExtensions
    {
        private const char Separator = ';';

        public static ScopeDataRecord[] GetData(this ScopeProgram program)
        {
            var lines = program.driveScopeData?.channelValues?.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
            return lines.Select(line => line.Split(Separator).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
                .Select(values => new ScopeDataRecord { Time = TimeSpan.FromMilliseconds(values[0]), Values = values.Skip(1).ToArray() })
                .ToArray();
        }

        public static ScopeOperation GetOperation(this ScopeProgram program)
        {
            if (program.driveScopeData == null)
            {
                return null;
            }
            return new ScopeOperation
            {
                ScopeGeneration = 2,
                IsContinuousCapture = !program.driveScopeData.isTriggerMode,
                SampleTime = (ushort)program.driveScopeData.interval
            };
        }

        public static List<ChannelRecord> GetChannels(this ScopeProgram program)
        {
            var settings = program.driveScopeData?.channelSetting?.Split(Separator) ?? Array.Empty<string>();
            var channels = new List<ChannelRecord>();
            for (var i = 0; i < settings.Length; i++)
            {
                if (int.TryParse(settings[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out var index) && index > 0)
                {
                    channels.Add(new ChannelRecord { Id = index, ChannelNumber = i, Scaling = 1, ShowYAxis = true, IsAutoScaling = true });
                }
            }
            return channels;
        }
    }
}
