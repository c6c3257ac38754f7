/*
 * Wraps one entry of the generation 2 channel list as a scope channel. Units, decimal places and
 * signedness are copied from the entry and can be changed, while the name, range and value source
 * are always read from it.
 */
using System;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// One of the fixed scope channels of a generation 2 drive, which records it as a raw word.
    /// </summary>
    public class ScopeChannel : IScopeChannel
    {
        public ScopeChannel(ScopeChannelDefinition channel)
        {
            Channel = channel;
            Units = channel.units;
            DecimalPlaces = channel.decimalPlaces;
            ForceValueToBeSigned = channel.signed;
        }

        #region Properties
        public ScopeChannelDefinition Channel { get; }

        public ScopeValueSource ValueSource => Channel.source;

        public ObjectIdentifier Id => null;

        /// <summary>
        /// Built from the slot index, so index 12 gives C12.
        /// </summary>
        public string Uid => $"C{Channel.index}";

        public int Index => Channel.index;

        public int Bit => 0;

        public string Name => Channel.name;

        public string Description => Channel.name;

        public string Units { get; set; }

        public int DecimalPlaces { get; set; }

        public double Minimum => Channel.minimum;

        public double Maximum => Channel.maximum;

        public double Default => 0;

        public double Scale => 1;

        public bool ForceValueToBeSigned { get; set; }
        #endregion

        public double GetTrueValue(double value)
        {
            // On a signed channel a raw word above 32767 wraps to negative before scaling: 65436
            // with 1 decimal place becomes 65436 - 65536 = -100, then -10.0. Unsigned values are
            // only scaled.
            if (ForceValueToBeSigned && value > short.MaxValue)
            {
                value -= ushort.MaxValue + 1;
            }
            return value / Math.Pow(10, DecimalPlaces);
        }

        public override string ToString() => Name;
    }
}
